/*
 * A user-defined colour entry: a name with saturation, sextant and angle values, each raising a
 * change notification only when its value differs.
 */
using ReactiveUI;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.PropertyEditor.Model;

public class CustomUserColor : ValidatableModel
{
    private string userName = null!;
    private int saturation;
    private int sextant;
    private int angle;

    /// <summary>
    /// ColorIndex is a plain auto-property, so changing it raises no notification, unlike the four
    /// properties below.
    /// </summary>
    public int ColorIndex { get; set; }
    public string UserColourName { get => userName; set => this.RaiseAndSetIfChanged(ref userName, value); }
    public int Saturation { get => saturation; set => this.RaiseAndSetIfChanged(ref saturation, value); }
    public int Sextant { get => sextant; set => this.RaiseAndSetIfChanged(ref sextant, value); }
    public int Angle { get => angle; set => this.RaiseAndSetIfChanged(ref angle, value); }
}
