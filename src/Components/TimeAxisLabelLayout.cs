#nullable disable
using System;
using System.Collections.Generic;

namespace SyncGantt.Components
{
    /// <summary>
    /// Pure, render-pass-scoped placement for collapsed time-axis labels. Candidates are
    /// supplied in chronological order with pre-measured text widths, so the layout is
    /// deterministic and machine independent for a fixed viewport/locale/font.
    /// </summary>
    internal static class TimeAxisLabelLayout
    {
        /// <summary>
        /// Places labels for candidates that must be supplied in chronological order.
        /// Candidates are tried in order, then densest-cell first: a label that fails does not
        /// occupy space, so one that fits later may still be shown -- the label analogue of
        /// sub-pixel tick culling. Fallbacks are upgraded to their preferred text in the final
        /// pass wherever that text fits without overlapping a neighbour.
        /// </summary>
        public static Choice[] Place(IReadOnlyList<Candidate> candidates, float minGap)
        {
            int n = candidates.Count;
            var choices = new Choice[n];
            // With no candidates the empty array is returned; every later step assumes at least
            // one entry.
            if (n == 0) return choices;

            var lefts = new float[n];
            var rights = new float[n];
            // The rightmost reservation so far. Labels are candidate-side aligned, so in a
            // window earlier candidates are exactly the ones occupying the space to the left.
            float lastRight = float.NegativeInfinity;

            // Greedy pass in order. A failing preferred width falls through to its fallback.
            for (int i = 0; i < n; i++)
            {
                var (boundaryX, cellWidth, primaryWidth, fallbackWidth) = candidates[i];
                // Primary is tried before fallback, so a fallback is only placed when the
                // preferred text was rejected.
                if (TryPlace(i, primaryWidth, Choice.Primary)
                    || (fallbackWidth is { } fw && TryPlace(i, fw, Choice.Fallback)))
                {
                    // Only a successful placement advances lastRight, so a rejected candidate
                    // leaves no reservation behind.
                    lastRight = rights[i];
                }
            }

            // Densest cells claim space first in a second pass. This lets the fine units of a
            // count-scaled window be shown wherever they fit, even after an earlier, coarser
            // boundary was declined -- the label analogue of a tick being hidden without
            // blocking a later one.
            var densestFirst = new int[n];
            for (int i = 0; i < n; i++) densestFirst[i] = i;
            // Widest cell first; equal widths keep candidate order, because Array.Sort is unstable
            // and the result must stay deterministic.
            Array.Sort(densestFirst, (a, b) =>
            {
                int byWidth = candidates[b].CellWidth.CompareTo(candidates[a].CellWidth);
                return byWidth != 0 ? byWidth : a.CompareTo(b);
            });

            foreach (int i in densestFirst)
            {
                if (choices[i] != Choice.None) continue;
                float? fallback = candidates[i].FallbackWidth;
                // Only candidates without a fallback are retried here; one that has a fallback and
                // failed the greedy pass stays None.
                if (fallback is null)
                    TryClaim(i, candidates[i].PrimaryWidth, Choice.Primary, reserveUpgrades: false);
            }

            // Finally upgrade fallbacks wherever the wider text now fits, denser cells first and
            // upgrades checking against every other reservation.
            foreach (int i in densestFirst)
            {
                // Only current fallbacks are considered; a successful upgrade rewrites this
                // label's span to the primary width.
                if (choices[i] == Choice.Fallback)
                    TryClaim(i, candidates[i].PrimaryWidth, Choice.Primary, reserveUpgrades: true);
            }

            return choices;

            // Example: cell 50, text 40, gap 6 gives 46 <= 50, so it fits; text 45 would need a
            // cell of 51.
            static bool Fits(float cellWidth, float textWidth, float minGap)
                => cellWidth >= textWidth + minGap;

            bool TryPlace(int i, float width, Choice choice)
            {
                var (boundaryX, cellWidth, _, _) = candidates[i];
                // Labels are centred on the boundary: x 100 with width 40 spans 80 to 120.
                float left = boundaryX - width / 2f;
                // Clearance is checked against the last accepted label only, which holds because
                // the greedy pass runs in candidate order.
                if (left < lastRight + minGap) return false;
                if (!Fits(cellWidth, width, minGap)) return false;

                // A bare next candidate is heading for this exact spot; a detectable fallback
                // already knows the tight gap is ahead. This preserves the Minute/Second slot
                // reserved for a later Hour/Minute boundary, and a fallback may not consume that
                // known reservation from a wider cell either.
                if (i + 1 < n)
                {
                    var next = candidates[i + 1];
                    // Reject only when the next candidate has no fallback, its primary fits its
                    // own cell, the two texts would come within minGap, and either this is a
                    // fallback or the next cell is wider.
                    if (next.FallbackWidth is null
                        && Fits(next.CellWidth, next.PrimaryWidth, minGap)
                        && left + width + minGap > next.BoundaryX - next.PrimaryWidth / 2f
                        && (choice == Choice.Fallback || next.CellWidth > cellWidth))
                    {
                        return false;
                    }
                }

                Place(i, left, width, choice);
                return true;
            }

            void TryClaim(int i, float width, Choice choice, bool reserveUpgrades)
            {
                if (!Fits(candidates[i].CellWidth, width, minGap)) return;
                float left = candidates[i].BoundaryX - width / 2f;
                float right = left + width;

                // Nearest already-placed neighbour on each side; overlap with anything further
                // away implies overlap with a near one, so those checks are sufficient.
                for (int p = i - 1; p >= 0; p--)
                {
                    // Unplaced candidates hold no space and are skipped rather than treated as
                    // barriers.
                    if (choices[p] == Choice.None) continue;
                    if (Right(p, reserveUpgrades) + minGap <= left) break;
                    return; // collides with a neighbour's displayed (or reserved) text
                }
                for (int p = i + 1; p < n; p++)
                {
                    if (choices[p] == Choice.None) continue;
                    if (right + minGap <= Left(p, reserveUpgrades)) break;
                    return;
                }

                // On an upgrade this overwrites the fallback span with the wider primary span.
                Place(i, left, width, choice);
            }

            float Right(int k, bool reserve)
            {
                // A retractable fallback reserves its wider preferred text when checking for
                // upgrades, so two displayed anchors never end up close enough to make that wider
                // text overlap the neighbour. The displayed rectangle remains the narrower span.
                if (reserve && choices[k] == Choice.Fallback)
                {
                    var (boundaryX, _, primaryWidth, _) = candidates[k];
                    return boundaryX + primaryWidth / 2f;
                }
                return rights[k];
            }

            float Left(int k, bool reserve)
            {
                if (reserve && choices[k] == Choice.Fallback)
                {
                    var (boundaryX, _, primaryWidth, _) = candidates[k];
                    return boundaryX - primaryWidth / 2f;
                }
                return lefts[k];
            }

            void Place(int i, float left, float width, Choice choice)
            {
                lefts[i] = left;
                rights[i] = left + width;
                choices[i] = choice;
            }
        }

        /// <summary>A boundary the axis considers worth labelling, with its cell geometry.</summary>
        /// <param name="BoundaryX">The x edge shared by the cells on either side.</param>
        /// <param name="CellWidth">Width of those cells; the label needs text plus a gap inside one.</param>
        /// <param name="PrimaryWidth">Width of the preferred label text.</param>
        /// <param name="FallbackWidth">
        /// Width of the compact fallback (e.g. time without seconds), or null when there is none.
        /// </param>
        internal readonly record struct Candidate(
            float BoundaryX,
            float CellWidth,
            float PrimaryWidth,
            float? FallbackWidth);

        internal enum Choice : byte { None, Primary, Fallback }
    }
}
