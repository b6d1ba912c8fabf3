/*
 * Lays out children as a two-column form. Even-indexed children form the label column and
 * odd-indexed ones the content column, so child 2k pairs with child 2k+1 on row k. MeasureOverride
 * stores the row heights and the widest label in _rowHeights and _leftColumnWidth, and
 * ArrangeOverride reads them back, so arrange depends on the preceding measure pass.
 * VerticalPadding separates rows and HorizontalPadding separates the columns, and changing either
 * invalidates both measure and arrange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RenreVia.Base
{
    public class LabelledStack : Panel
    {
        public double VerticalPadding
        {
            get => (double)GetValue(VerticalPaddingProperty);
            set => SetValue(VerticalPaddingProperty, value);
        }

        public double HorizontalPadding
        {
            get => (double)GetValue(HorizontalPaddingProperty);
            set => SetValue(HorizontalPaddingProperty, value);
        }

        /// <summary>
        /// Holds one entry per complete label/content pair, written by MeasureOverride and read by
        /// ArrangeOverride.
        /// </summary>
        List<double> _rowHeights = new List<double>();
        double _leftColumnWidth;

        public static readonly DependencyProperty VerticalPaddingProperty =
            DependencyProperty.Register("VerticalPadding", typeof(double), typeof(LabelledStack),
                                  new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure
                                                                     | FrameworkPropertyMetadataOptions.AffectsArrange));


        public static readonly DependencyProperty HorizontalPaddingProperty =
            DependencyProperty.Register("HorizontalPadding", typeof(double), typeof(LabelledStack),
                                  new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure
                                                                     | FrameworkPropertyMetadataOptions.AffectsArrange));

        protected override Size MeasureOverride(Size availableSize)
        {
            // Labels are measured against the full available size, before the content column's
            // width is known.
            var leftColumnSizes = Children.OfType<UIElement>().Where((child, i) => i % 2 == 0).Select(x =>
            {
                x.Measure(availableSize);
                return x.DesiredSize;
            }).ToList();

            _rowHeights = leftColumnSizes.Select(x => x.Height).ToList();
            // An empty left column has zero width.
            _leftColumnWidth = leftColumnSizes.Select(x => x.Width).DefaultIfEmpty(0.0).Max();

            // Content gets whatever width the widest label and the padding leave. The value is
            // clamped at 0 because Size rejects negative widths.
            var rightSpace = new Size(
                Math.Max(0, availableSize.Width - _leftColumnWidth - HorizontalPadding),
                availableSize.Height);

            var rightColumnSizes = Children.OfType<UIElement>().Where((child, i) => i % 2 == 1).Select(x =>
            {
                x.Measure(rightSpace);
                return x.DesiredSize;
            }).ToList();

            // Each row is as tall as the taller child of its pair. Zip stops at the shorter list,
            // so a trailing label with no content partner gets no row and is not arranged.
            _rowHeights = _rowHeights.Zip(rightColumnSizes.Select(x => x.Height), (a, b) => Math.Max(a, b)).ToList();

            // Height adds padding after every row and then removes one, clamped at 0 when there
            // are no rows. Rows of 20, 30 and 25 with padding 5 give 90.
            return new Size(
                _leftColumnWidth + HorizontalPadding + rightColumnSizes.Select(x => x.Width).DefaultIfEmpty(0.0).Max(),
                Math.Max(0, _rowHeights.Sum(x => x + VerticalPadding) - VerticalPadding)
                );
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var offset = 0.0;
            foreach (var tuple in Children.OfType<UIElement>()
                                        .Where((child, i) => i % 2 == 0)
                                        .Zip(_rowHeights, Tuple.Create))
            {
                tuple.Item1.Arrange(new Rect(0, offset, _leftColumnWidth, tuple.Item2));
                offset += tuple.Item2 + VerticalPadding;
            }

            offset = 0.0;
            foreach (var tuple in Children.OfType<UIElement>()
                                        .Where((child, i) => i % 2 == 1)
                                        .Zip(_rowHeights, Tuple.Create))
            {
                var offsetX = _leftColumnWidth + HorizontalPadding;
                // Content stretches to the remaining final width rather than to its desired width.
                tuple.Item1.Arrange(new Rect(offsetX, offset, finalSize.Width - offsetX, tuple.Item2));
                offset += tuple.Item2 + VerticalPadding;
            }

            return base.ArrangeOverride(finalSize);
        }
    }
}
