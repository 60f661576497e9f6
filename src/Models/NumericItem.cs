/*
 * Pairs a numeric value with display text and a format string. T must be equatable and
 * formattable.
 */
using System;

namespace VELVITO.ViewModels.BELSADEX.Models
{
    public class NumericItem<T>
        where T : IEquatable<T>, IFormattable
    {
        public T Value { get; set; }

        public string DisplayText { get; set; }

        public string DisplayFormat { get; set; }
    }
}
