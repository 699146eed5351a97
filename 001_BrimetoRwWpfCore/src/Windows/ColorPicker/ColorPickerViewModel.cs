/*
 * State of ColorPickerView: the picked colour and its hue (0..360), saturation and value (0..1).
 * Setting the colour recomputes the three HSV parts; setting one of them rebuilds the colour.
 */
using System.Windows.Media;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.Wpf.Core.Windows.ColorPicker;

public class ColorPickerViewModel : ViewModelBase
{
    private Color _color = Colors.Red;
    private float _hue;
    private float _saturation = 1;
    private float _value = 1;

    public Color Color
    {
        get => _color;
        set
        {
            if (_color == value)
                return;

            _color = value;
            HsvColorHelper.ToHsv(value, out _hue, out _saturation, out _value);
            OnPropertyChanged();
            OnPropertyChanged(nameof(Hue));
            OnPropertyChanged(nameof(Saturation));
            OnPropertyChanged(nameof(Value));
        }
    }

    public float Hue
    {
        get => _hue;
        set
        {
            _hue = value;
            OnPropertyChanged();
            UpdateColor();
        }
    }

    public float Saturation
    {
        get => _saturation;
        set
        {
            _saturation = value;
            OnPropertyChanged();
            UpdateColor();
        }
    }

    public float Value
    {
        get => _value;
        set
        {
            _value = value;
            OnPropertyChanged();
            UpdateColor();
        }
    }

    private void UpdateColor()
    {
        var color = HsvColorHelper.FromHsv(_hue, _saturation, _value);
        if (_color == color)
            return;

        _color = color;
        OnPropertyChanged(nameof(Color));
    }
}
