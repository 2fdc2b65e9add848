/*
 * Holds a custom dimming curve as a list of integer points plus conduction limits, and compares
 * curves by the points they contain.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using ReactiveUI;

using IxneNor.CBus.Models;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class CustomDimmingCurveDetails : ValidatableModel
    {
        private List<System.Drawing.Point> curvePoints = new List<Point>();

        public CustomDimmingCurveDetails()
        {
            // These defaults hold until the limits are assigned; neither property raises change
            // notification.
            MinConduction = 1800;
            MaxConduction = 8000;
        }
        public int CurveIndex { get; set; }

        public List<Point> CurvePoints => curvePoints;

        public int MinConduction { get; set; }

        public int MaxConduction { get; set; }

        public void AddCurvePoints(int xCoOrdinates, int yCoOrdinates)
        {
            curvePoints.Add(new Point(xCoOrdinates, yCoOrdinates));
            // Points added straight through CurvePoints skip this notification, since that getter
            // returns the live list.
            this.RaisePropertyChanged(nameof(CurvePoints));
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (obj is CustomDimmingCurveDetails)
            {
                CustomDimmingCurveDetails dimmingCurve = (CustomDimmingCurveDetails)obj;
                // True when every point of this curve appears in the other; order and duplicates
                // are ignored and extra points in the other curve are not checked, so [(1,1)]
                // equals [(1,1),(2,2)] but not the reverse.
                return !curvePoints.Except(dimmingCurve.CurvePoints).Any();
            }
            return false;
        }
    }
}
