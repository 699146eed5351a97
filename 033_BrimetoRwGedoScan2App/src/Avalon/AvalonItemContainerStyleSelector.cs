/*
 * Supplies AvalonDock with container styles that bind each layout item to its view model through
 * the Model path, with one style for tools and one for documents. Both styles are built once in
 * the constructor and share the same setter instances, and the tool style also gets hide bindings.
 * The close-all commands are created lazily on first access, which happens inside CreateStyles, so
 * they exist before any style is handed out.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AvalonDock.Controls;
using AvalonDock.Converters;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.App.Avalon
{
    public class AvalonItemContainerStyleSelector : StyleSelector
    {
        private CommandBase _closeAllButThisCommand;
        private CommandBase _closeAllCommand;
        public AvalonItemContainerStyleSelector()
        {
            CreateStyles();
        }

        public Style ToolStyle { get; private set; }
        public Style DocumentStyle { get; private set; }

        /// <summary>
        /// Tools are checked first, so a model that implements both interfaces gets the tool style;
        /// any other item throws.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is IAvalonTool)
                return ToolStyle;

            if (item is IAvalonDocument)
                return DocumentStyle;

            throw new ArgumentException("Cannot select style for " + item.GetType());
        }

        private void CreateStyles()
        {
            // LayoutItem is the base of AvalonDock's item containers, so these setters apply to
            // both document and anchorable items.
            DocumentStyle = new Style(typeof(LayoutItem));
            // ContentId is read only once, because it identifies the item when a layout is saved
            // and restored.
            var contentIdSetter = new Setter(LayoutItem.ContentIdProperty, new Binding("Model.ContentId") { Mode = BindingMode.OneTime });
            var titleSetter = new Setter(LayoutItem.TitleProperty, new Binding("Model.Title") { Mode = BindingMode.OneWay });
            var canCloseSetter = new Setter(LayoutItem.CanCloseProperty, new Binding("Model.CanClose") { Mode = BindingMode.OneWay });
            var canFloatSetter = new Setter(LayoutItem.CanFloatProperty, new Binding("Model.CanFloat") { Mode = BindingMode.OneWay });
            // IsActive and IsSelected are two-way, so activation and selection made in the dock UI
            // flow back to the model.
            var isActiveSetter = new Setter(LayoutItem.IsActiveProperty, new Binding("Model.IsActive") { Mode = BindingMode.TwoWay });
            var isSelectedSetter = new Setter(LayoutItem.IsSelectedProperty, new Binding("Model.IsSelected") { Mode = BindingMode.TwoWay });
            // Two-way, so hiding an item in the UI clears Model.IsVisible; the converter parameter
            // makes false map to Hidden rather than Collapsed.
            var visibilitySetter = new Setter(UIElement.VisibilityProperty, new Binding("Model.IsVisible") { Mode = BindingMode.TwoWay, Converter = new BoolToVisibilityConverter(), ConverterParameter = Visibility.Hidden });
            var closeCommandSetter = new Setter(LayoutItem.CloseCommandProperty, new Binding("Model.CloseCommand") { Mode = BindingMode.OneWay });
            // These setters take the command objects directly rather than bindings, so every item
            // shares the same two instances.
            var closeAllButThisCommandSetter = new Setter(LayoutItem.CloseAllButThisCommandProperty, CloseAllButThisCommand);
            var closeAllCommandSetter = new Setter(LayoutItem.CloseAllCommandProperty, CloseAllCommand);

            DocumentStyle.Setters.Add(contentIdSetter);
            DocumentStyle.Setters.Add(titleSetter);
            DocumentStyle.Setters.Add(canCloseSetter);
            DocumentStyle.Setters.Add(canFloatSetter);
            DocumentStyle.Setters.Add(isActiveSetter);
            DocumentStyle.Setters.Add(isSelectedSetter);
            DocumentStyle.Setters.Add(visibilitySetter);
            DocumentStyle.Setters.Add(closeCommandSetter);
            DocumentStyle.Setters.Add(closeAllButThisCommandSetter);
            DocumentStyle.Setters.Add(closeAllCommandSetter);

            ToolStyle = new Style(typeof(LayoutAnchorableItem));
            ToolStyle.Setters.Add(contentIdSetter);
            ToolStyle.Setters.Add(titleSetter);
            ToolStyle.Setters.Add(canCloseSetter);
            ToolStyle.Setters.Add(canFloatSetter);
            ToolStyle.Setters.Add(isActiveSetter);
            ToolStyle.Setters.Add(isSelectedSetter);
            ToolStyle.Setters.Add(visibilitySetter);
            ToolStyle.Setters.Add(closeCommandSetter);
            ToolStyle.Setters.Add(closeAllButThisCommandSetter);
            ToolStyle.Setters.Add(closeAllCommandSetter);

            // CanHide and HideCommand exist only on LayoutAnchorableItem, which is why they go to
            // the tool style alone.
            var canHideSetter = new Setter(LayoutAnchorableItem.CanHideProperty, new Binding("Model.CanHide") { Mode = BindingMode.TwoWay });
            var hideCommandSetter = new Setter(LayoutAnchorableItem.HideCommandProperty, new Binding("Model.HideCommand") { Mode = BindingMode.OneWay });

            ToolStyle.Setters.Add(canHideSetter);
            ToolStyle.Setters.Add(hideCommandSetter);
        }

        /// <summary>
        /// Created on first read and cached in the field, so later reads return the same instance
        /// the setters already hold.
        /// </summary>
        public CommandBase CloseAllButThisCommand => _closeAllButThisCommand ??
                                                     (_closeAllButThisCommand = new DelegateCommand(
                                                         CloseAllButThisExecute, CloseAllButThisCanExecute,
                                                         "CloseAllButThisCommand"));

        private static bool CloseAllButThisCanExecute(object parameter)
        {
            return false;
        }

        private static void CloseAllButThisExecute(object parameter)
        {
            throw new NotSupportedException();
        }


        public CommandBase CloseAllCommand => _closeAllCommand ??
                                              (_closeAllCommand =
                                                  new DelegateCommand(CloseAllExecute, CloseAllCanExecute,
                                                      "CloseAllCommand"));

        private static bool CloseAllCanExecute(object parameter)
        {
            return false;
        }

        private static void CloseAllExecute(object parameter)
        {
            throw new NotSupportedException();
        }
    }
}
