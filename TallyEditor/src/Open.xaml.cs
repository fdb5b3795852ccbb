/*
 * Provides a constant editor block that always evaluates to false and serialises as "False". It
 * has no children, no owner and no subscriptions, so SetOwner and Dispose do nothing and
 * PropertyChanged is never raised.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TallyEditor
{
    /// <summary>
    /// Interaction logic for Open.xaml
    /// </summary>
    public partial class Open : UserControl, IBooleanExpression
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The value is fixed, so no change notification is ever needed.
        /// </summary>
        public bool BooleanValue { get { return false; } }

        public static ExpressionContainer CreateFactory()
        {
            ExpressionContainer c = new ExpressionContainer();
            Open Open = new Open();
            c.Item = Open;
            c.IsFactory = true;
            return c;
        }

        public static ExpressionContainer NewExpression()
        {
            ExpressionContainer c = new ExpressionContainer();
            Open Open = new Open();
            c.Item = Open;
            return c;
        }

        public bool IsTargetOnly
        {
            get
            {
                return false;
            }
        }

        public Open()
        {
            InitializeComponent();
        }

        public string Expression
        {
            get { return "False"; }
        }

        public void SetOwner(ExpressionContainer owner)
        {
        }

        /// <summary>
        /// Each call returns a new, separate Open block that is not marked as a factory.
        /// </summary>
        public ExpressionContainer Factory()
        {
            ExpressionContainer c = new ExpressionContainer();
            Open Open = new Open();
            c.Item = Open;
            return c;
        }

        public void Dispose()
        {
        }
    }
}
