using System.Windows;

namespace AlbeLix.Models {
    /// <summary>
    /// Данные о мониторе локального рабочего стола
    /// </summary>
    public class Monitor {
        /// <summary>
        /// The parameter order is bounds, workingArea, name, isPrimary, and then the edges in the
        /// order left, right, top, bottom. Swapping any two doubles still compiles, so check the
        /// argument order at each call site.
        /// </summary>
        public Monitor(Rect bounds,
            Rect workingArea,
            string name,
            bool isPrimary,
            double left, double right, double top, double bottom) {
            Name = name;
            IsPrimary = isPrimary;
            Bounds = bounds;
            WorkingArea = workingArea;
            // The edges are stored as given and are not computed from Bounds, so the two can
            // differ if a caller passes inconsistent values.
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        /// <summary>
        /// Границы монитора.
        /// </summary>
        public Rect Bounds { get; set; }

        /// <summary>
        /// Рабочая область монитора.
        /// </summary>
        public Rect WorkingArea { get; set; }

        /// <summary>
        /// Название
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Является ли монитор основным
        /// </summary>
        public bool IsPrimary { get; set; }

        /// <summary>
        /// Абсциссы: Left - левая граница по x, Right - правая.
        /// </summary>
        public double Left { get; set; }

        /// <summary>
        /// This is the right edge on x, paired with Left.
        /// </summary>
        public double Right { get; set; }

        /// <summary>
        /// Аналогичная операция с y вместо x.
        /// </summary>
        public double Top { get; set; }

        /// <summary>
        /// This is the bottom edge on y, paired with Top.
        /// </summary>
        public double Bottom { get; set; }
    }
}
