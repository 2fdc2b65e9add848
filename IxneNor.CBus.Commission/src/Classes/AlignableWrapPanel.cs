/*
 * Lays out child elements left to right in rows that wrap when the next child would pass the
 * available width, and splits each row into left, centre and right groups. MeasureOverride and
 * ArrangeOverride apply the same row-breaking rule to each child's DesiredSize, so the rows that
 * are measured are the rows that get arranged. ArrangeLine then places one row, and a child wider
 * than the panel gets a row of its own.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace IxneNor.CBus.Commission.Classes
{

    public class AlignableWrapPanel : Panel
    {

        /// <summary>
        /// Used only for children that are not FrameworkElements, because a FrameworkElement child
        /// uses its own HorizontalAlignment instead.
        /// </summary>
        public HorizontalAlignment HorizontalContentAlignment
        {
            get
            {
                return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty);
            }
            set
            {
                SetValue(HorizontalContentAlignmentProperty, value);
            }
        }

        /// <summary>
        /// AffectsMeasure makes any change re-run measurement, which in WPF also leads to a new
        /// arrange pass.
        /// </summary>
        public static readonly DependencyProperty
                            HorizontalContentAlignmentProperty =
                                DependencyProperty.Register("HorizontalContentAlignment",
                                typeof(HorizontalAlignment),
                                typeof(AlignableWrapPanel),
                                new FrameworkPropertyMetadata(
                                    HorizontalAlignment.Left,
                                    FrameworkPropertyMetadataOptions.AffectsMeasure));

        protected override Size MeasureOverride(Size constraint)
        {
            Size layoutSize = new Size();
            Size currentLineSize = new Size();

            UIElementCollection children = InternalChildren;
            for (int i = 0; i < children.Count; i++)
            {
                UIElement child = children[i];

                // Each child is measured against the whole panel size, not the space left in its
                // row, so DesiredSize reflects the child alone.
                child.Measure(constraint);

                Size sz = child.DesiredSize;
                // With width 100 and children of 40, 40 and 40, the first two make an 80-wide row
                // and the third would reach 120, so it starts the next row. An infinite width
                // never wraps.
                if (currentLineSize.Width + sz.Width > constraint.Width) //wrap to a new line
                {
                    layoutSize.Width = System.Math.Max(currentLineSize.Width, layoutSize.Width);
                    layoutSize.Height += currentLineSize.Height;

                    currentLineSize = sz;

                    //item itself is bigger than the line
                    if (sz.Width > constraint.Width)
                    {
                        // An oversized child adds its own height and leaves an empty current row,
                        // so the following child starts a fresh one.
                        layoutSize.Width = System.Math.Max(sz.Width, layoutSize.Width);
                        layoutSize.Height += sz.Height;
                        currentLineSize = new Size();
                    }
                }
                else //continue to accumulate a line
                {
                    currentLineSize.Width += sz.Width;
                    currentLineSize.Height = System.Math.Max(sz.Height, currentLineSize.Height);
                }
            }

            // Closes the last, possibly partial row, and with no children the result is a zero
            // size.
            layoutSize.Width = System.Math.Max(currentLineSize.Width, layoutSize.Width);
            layoutSize.Height += currentLineSize.Height;
            return layoutSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            int firstInLine = 0;
            Size currentLineSize = new Size();
            double accumulatedHeight = 0;
            UIElementCollection children = InternalChildren;

            for (int i = 0; i < children.Count; i++)
            {
                Size sz = children[i].DesiredSize;

                // This must use the same comparison as MeasureOverride, or the arranged rows would
                // not match the height reported during measurement.
                if (currentLineSize.Width + sz.Width > arrangeBounds.Width) //need to switch to another line
                {
                    // Places children from firstInLine up to but not including i, and i then
                    // begins the next row.
                    ArrangeLine(accumulatedHeight, currentLineSize, arrangeBounds.Width, firstInLine, i);

                    accumulatedHeight += currentLineSize.Height;
                    currentLineSize = sz;
                    firstInLine = i;

                    if (sz.Width > arrangeBounds.Width) //the element is wider then the constraint - give it a separate line                    
                    {
                        // The oversized item is placed alone. The end index passed here stays
                        // exclusive, and the next line starts after it.
                        ArrangeLine(accumulatedHeight, sz, arrangeBounds.Width, i, i + 1);
                        accumulatedHeight += sz.Height;
                        currentLineSize = new Size();
                        firstInLine = i + 1;
                    }

                }
                else //continue to accumulate a line
                {
                    currentLineSize.Width += sz.Width;
                    currentLineSize.Height = System.Math.Max(sz.Height, currentLineSize.Height);
                }
            }

            // Skips the final call when the last child was oversized and has already been placed.
            if (firstInLine < children.Count)
                ArrangeLine(accumulatedHeight, currentLineSize, arrangeBounds.Width, firstInLine, children.Count);

            // The panel claims the full bounds it was given, whatever the total size of its rows.
            return arrangeBounds;
        }

        private void ArrangeLine(double y, Size lineSize, double boundsWidth, int start, int end)
        {
            var children = InternalChildren;

            // Every HorizontalAlignment value has a key, so the Add below never misses a list.
            var controlsByAlignment = new Dictionary<HorizontalAlignment, List<UIElement>>
            {
                { HorizontalAlignment.Left, new List<UIElement>() },
                { HorizontalAlignment.Stretch, new List<UIElement>() },
                { HorizontalAlignment.Center, new List<UIElement>() },
                { HorizontalAlignment.Right, new List<UIElement>() },
            };

            for (var i = start; i < end; i++)
            {
                var child = children[i];
                var alignment = HorizontalContentAlignment;
                var element = child as FrameworkElement;
                if (element != null)
                {
                    alignment = element.HorizontalAlignment;
                }
                controlsByAlignment[alignment].Add(child);
            }

            // Half the unused width goes before the Center block and half before the Right block.
            // With bounds 100 and a 60-wide row of three 20-wide items, one per group, the gap is
            // 20: Left sits at 0, Center at 40 and Right at 80, ending flush at 100.
            var alignedGapWidth = (boundsWidth - lineSize.Width) / 2;
            var horizontalOffset = 0.0D;

            // Stretch children sit right after the Left ones at their desired width and are not
            // widened.
            foreach (var alignment in new[] { HorizontalAlignment.Left, HorizontalAlignment.Stretch, HorizontalAlignment.Center, HorizontalAlignment.Right })
            {
                var controls = controlsByAlignment[alignment];
                foreach (var control in controls)
                {
                    // Each child gets the full row height, so a shorter child is positioned inside
                    // it by its own vertical settings.
                    control.Arrange(new Rect(horizontalOffset, y, control.DesiredSize.Width, lineSize.Height));
                    horizontalOffset += control.DesiredSize.Width;
                }
                if (alignment == HorizontalAlignment.Stretch || alignment == HorizontalAlignment.Center)
                    horizontalOffset += alignedGapWidth; // Gap before the Center and Right blocks.
            }

        }
    }
}
