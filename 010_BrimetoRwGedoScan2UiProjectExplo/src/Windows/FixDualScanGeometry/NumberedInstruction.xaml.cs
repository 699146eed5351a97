/*
 * A user control that exposes an instruction's number, its text and optional extra content as
 * dependency properties, so XAML can set or bind them. The CLR properties only wrap GetValue and
 * SetValue, because WPF bindings write to the dependency property directly and bypass those
 * wrappers.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.FixDualScanGeometry
{
    /// <summary>
    /// Interaction logic for NumberedInstruction.xaml
    /// </summary>
    public partial class NumberedInstruction : UserControl
    {
        /// <summary>
        /// The registered defaults for the number and the text apply until a value is set or bound.
        /// </summary>
        public static readonly DependencyProperty InstructionNumberProperty =
            DependencyProperty.Register(nameof(InstructionNumber), typeof(int), typeof(NumberedInstruction),
                new PropertyMetadata(7));

        public static readonly DependencyProperty InstructionTextProperty =
            DependencyProperty.Register(nameof(InstructionText), typeof(string), typeof(NumberedInstruction),
                new PropertyMetadata("InstructionText"));

        /// <summary>
        /// Typed as object so any element or value can be placed there. It defaults to null.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentProperty = 
            DependencyProperty.Register(nameof(AdditionalContent), typeof(object), typeof(NumberedInstruction),
                new PropertyMetadata(default(object)));

        public NumberedInstruction()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keep these wrappers free of extra logic, because bindings and XAML never run them.
        /// </summary>
        public int InstructionNumber
        {
            get => (int)GetValue(InstructionNumberProperty);
            set => SetValue(InstructionNumberProperty, value);
        }

        public string InstructionText
        {
            get => (string)GetValue(InstructionTextProperty);
            set => SetValue(InstructionTextProperty, value);
        }

        public object AdditionalContent
        {
            get => GetValue(AdditionalContentProperty);
            set => SetValue(AdditionalContentProperty, value);
        }
    }
}
