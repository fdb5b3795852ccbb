/*
 * A constant expression with no inputs. Its value is always true and its text is "True"; it
 * ignores any owner and holds no state, so disposal has nothing to release.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TallyEditor
{
    /// <summary>
    /// Interaction logic for Close.xaml
    /// </summary>
    public partial class Close : UserControl, IBooleanExpression
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The value is fixed, so nothing here ever raises PropertyChanged.
        /// </summary>
        public bool BooleanValue
        {
            get { return true; }
        }

        /// <summary>
        /// Palette template: the same as NewExpression, except that the container is marked
        /// IsFactory.
        /// </summary>
        public static ExpressionContainer CreateFactory()
        {
            ExpressionContainer EC = new ExpressionContainer();
            Close A = new Close();
            EC.Item = A;
            EC.IsFactory = true;
            return EC;
        }

        public static ExpressionContainer NewExpression()
        {
            ExpressionContainer EC = new ExpressionContainer();
            Close A = new Close();
            EC.Item = A;
            return EC;
        }

        public Close()
        {
            InitializeComponent();
        }

        public String Expression { get {return "True"; } }

        public bool IsTargetOnly
        {
            get { return false; }
        }

        public void SetOwner(ExpressionContainer owner)
        {
        }

        /// <summary>
        /// Called on a template to produce a fresh instance whose container is not marked
        /// IsFactory.
        /// </summary>
        public ExpressionContainer Factory()
        {
            ExpressionContainer EC = new ExpressionContainer();
            Close IT = new Close();
            EC.Item = IT;
            return EC;
        }

        public void Dispose()
        {
        }
    }
}
