/*
 * Chooses the template for an item: NullTemplate when it is null, is not a Matrix.InputPort, or is
 * Matrix.InputPort.NoSourceInstance; NormalTemplate for any other input port.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaldaDor
{
    public class OutputPortSignalSourceSelector : DataTemplateSelector
    {
        public DataTemplate NullTemplate { get; set; }
        public DataTemplate NormalTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null || !(item is Matrix.InputPort) || item == Matrix.InputPort.NoSourceInstance)
            {
                return NullTemplate;
            }
            return NormalTemplate;
        }
    }
}
