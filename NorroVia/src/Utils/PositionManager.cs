/*
 * Lays out controls in rows and stacks by remembering, for each (cid, line) pair, the widest
 * control seen and a running height. Reset(list) rebuilds the table from each control's
 * ActualWidth and then sorts it by cid and then line. GetWidth turns an entry's place in that
 * order into a horizontal offset, and GetHeight hands out successive vertical offsets within one
 * entry. The table is static and shared by all callers, and GetHeight's running totals keep
 * growing until the next Reset. SnapToGrid and SnapToGridCenter round positions to a grid spacing
 * when one is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using NorroVia.ViewModels;

namespace NorroVia.Utils
{
    class PositionManager
    {
        /// <summary>
        /// GetWidth depends on the cid-then-line order set by Sort; entries added by Update after a
        /// Sort sit at the end until the list is sorted again.
        /// </summary>
        private static List<Coord> posList = new List<Coord>();

        /// <summary>
        /// One table entry: width is the widest control seen for the pair, and height is the
        /// running vertical offset that GetHeight advances from zero.
        /// </summary>
        private class Coord
        {
            public byte cid;
            public byte line;
            public double width;
            public double height;

            public Coord(byte c, byte l, double w)
            {
                cid = c;
                line = l;
                width = w;
                height = 0.0;
            }
        }

        public static void Reset()
        {
            posList = new List<Coord>();
        }

        public static void Update(byte cid, byte line, double width)
        {
            Coord coord = posList.FirstOrDefault(x => (x.line == line && x.cid == cid));
            // Duplicates merge: a second control for the same pair can only widen the entry, so
            // widths 80 then 120 leave 120.
            if (coord != null)
            {
                coord.width = Math.Max(coord.width, width);
            }
            else
            {
                posList.Add(new Coord(cid, line, width));
            }
        }

        /// <summary>
        /// Returns the sum of width plus margin over every entry ahead of the requested one in list
        /// order, across all cids and lines. For example, entries (1,0) width 100, (1,1) width 50
        /// and (2,0) width 80 with margin 10 give (2,0) an offset of 170. An unknown pair gives 0.
        /// </summary>
        public static double GetWidth(byte cid, byte line, double margin, ushort gridx)
        {
            if (gridx > 0)
            {
                // With a grid the margin is dropped and each partial sum is snapped instead; with
                // grid 25, a first width of 90 becomes 100, then 100+50 stays 150.
                margin = 0.0;
            }
            Coord coord = posList.FirstOrDefault(x => (x.line == line && x.cid == cid));
            if (coord != null)
            {
                double width = 0.0;
                foreach (Coord c in posList)
                {
                    if (c == coord)
                        return width;
                    else
                    {
                        width += (c.width + margin);
                        if (gridx > 0)
                        {
                            width = SnapToGrid(width, gridx);
                        }
                    }
                }
            }
            return 0.0;
        }

        /// <summary>
        /// Each call returns the entry's current height and then advances it by myHeight plus
        /// margin, so repeated calls stack items. With myHeight 40 and margin 5 the calls return 0,
        /// 45, 90; with grid 20 and myHeight 30 they return 0, 40, 80, since 30 snaps to 40 and 70
        /// to 80.
        /// </summary>
        public static double GetHeight(byte cid, byte line, double margin, double myHeight, ushort gridy)
        {
            if (gridy > 0)
            {
                margin = 0.0;
            }

            Coord coord = posList.FirstOrDefault(x => (x.line == line && x.cid == cid));
            if (coord != null)
            {
                double oldHeight = coord.height;
                coord.height += (myHeight + margin);
                if (gridy > 0)
                {
                    coord.height = SnapToGrid(coord.height, gridy);
                }
                return oldHeight;
            }
            return 0.0;
        }

        public static void Sort()
        {
            posList.Sort(CoordComparer);
        }

        private static int CoordComparer(Coord t1, Coord t2)
        {
            if (t1.cid > t2.cid)
                return 1;
            else if (t1.cid < t2.cid)
                return -1;

            if (t1.line > t2.line)
                return 1;
            else if (t1.line < t2.line)
                return -1;

            return 0;
        }

        /// <summary>
        /// Throws as soon as a control's DataContext is not a SynopticObjectViewModel, leaving the
        /// table only partly filled and unsorted.
        /// </summary>
        internal static void Reset(List<UserControl> synopticObjects)
        {
            Reset();
            foreach (UserControl uc in synopticObjects)
            {
                SynopticObjectViewModel sovm = uc.DataContext as SynopticObjectViewModel;
                if (sovm == null)
                {
                    throw (new Exception("uc without sovm"));
                }
                // Only the width comes from the control; heights are supplied later, call by call,
                // to GetHeight.
                Update(sovm.ControllerID, sovm.Line, uc.ActualWidth);
            }
            Sort();
        }

        /// <summary>
        /// Rounds any off-grid value away from zero to the next multiple: 23 with grid 10 gives 30
        /// and -23 gives -30; exact multiples come back unchanged.
        /// </summary>
        public static double SnapToGrid(double pos, ushort g)
        {
            if ((pos % g) != 0)
            {
                return (Math.Truncate((pos / g)) + Math.Sign(pos)) * g;
            }
            else
            {
                return pos;
            }
        }

        /// <summary>
        /// Rounds to the nearest multiple, halves away from zero, by adding half a step before
        /// truncating: 23 gives 20, 26 gives 30 and -26 gives -30.
        /// </summary>
        public static double SnapToGridCenter(double pos, ushort g)
        {
            if ((pos % g) != 0)
            {
                pos += (Math.Sign(pos) * g * 0.5);
                return Math.Truncate((pos / g)) * g;
            }
            else
            {
                return pos;
            }
        }

    }
}
