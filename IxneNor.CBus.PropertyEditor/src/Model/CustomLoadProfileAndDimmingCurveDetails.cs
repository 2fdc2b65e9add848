/*
 * Pairs a custom load profile with its dimming curve so both travel as one object.
 */
namespace IxneNor.CBus.PropertyEditor.Model
{
    public class CustomLoadProfileAndDimmingCurveDetails
    {
        public CustomLoadProfileDetails LoadProfileDetails { get; set; }

        public CustomDimmingCurveDetails DimmingCurveDetails { get; set; }

    }
}
