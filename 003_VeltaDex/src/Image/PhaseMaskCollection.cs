using System;
using System.Collections.Generic;

namespace VeltaDex.Image {
    /// <summary>
    /// Struct that specifies the range of lines in a phase mask.
    /// </summary>
    public struct MaskPhase {
        /// <summary>
        /// Both lines are inclusive, matching LineConstrainedImageLineSource.
        /// </summary>
        public long FirstLine;
        public long LastLine;

        public MaskPhase(long first, long last) {
            FirstLine = first;
            LastLine = last;
        }
    }

    /// <summary>
    /// Class that wraps a set of mask files -- if there are multiple
    /// masks that apply to a single image file in the print-buffer
    /// one on top of the other. This class gets all the information necessary
    /// from the XML in that file. Usually LastLine will equal VerticalDots
    /// in the ImageLineSource.
    /// 
    /// All the ImageCache objects inside are connected to
    /// through the ImageLineSource parameter in the constructor.
    /// </summary>
    public class PhaseMaskCollection {

        /// <summary>
        /// List of image caches, one per phase, connected
        /// to ConstrainedLineSource objects.
        /// </summary>
        private List<ImageCache> phases;
        /// <summary>
        /// Size of each image cache.
        /// </summary>
        private readonly int cacheSize;

        #region Constructors

        /// <summary>
        /// The default cache holds 5000 lines per phase.
        /// </summary>
        public PhaseMaskCollection() : this(5000) {}

        public PhaseMaskCollection(int cacheSize) {
            this.cacheSize = cacheSize;
            phases = new List<ImageCache>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Associate the phases from an ImageFile source with
        /// this phase mask collection. The ImageLineSource
        /// must already be open.
        /// </summary>
        /// <param name="source">Open ImageLineSource.</param>
        /// <param name="phaseRanges">List of phase ranges obtained from an VELVOVOMaskFile source.</param>
        public void SetPhases(ImageLineSource source, IEnumerable<MaskPhase> phaseRanges) {
            SetPhases(source, phaseRanges, false);
        }

        /// <summary>
        /// Reversed phases use a cache that serves the phase range bottom up; all phases wrap the
        /// same source.
        /// </summary>
        public void SetPhases(ImageLineSource source, IEnumerable<MaskPhase> phaseRanges, bool reversed) {
            // clear any existing phases
            Close();
            // setup an image cache for each phase
            foreach (MaskPhase phase in phaseRanges) {
                ImageCache newPhase;
                if (!reversed) {
                    newPhase = new ImageCache(cacheSize);
                } else {
                    newPhase = new VerticalReverseImageCache(cacheSize, new Global.LongRange(phase.FirstLine, phase.LastLine));
                }
                newPhase.SetDataSource(new LineConstrainedImageLineSource(source, phase.FirstLine, phase.LastLine));
                phases.Add(newPhase);
            }
        }

        /// <summary>
        /// Prime the caches with the initial set of lines.
        /// </summary>
        /// <param name="prependLines">Number of lines to cache.</param>
        public void InitPhases(int prependLines) {
            foreach (ImageCache cache in phases) {
                // Clearing first means a repeated prime starts from an empty cache instead of
                // adding to old lines.
                cache.ClearCache();
                cache.CacheLines(prependLines);
            }
        }

        /// <summary>
        /// Update the caches by clearing a number of lines.
        /// </summary>
        /// <param name="retireLines">Number of lines to clear / clean up.</param>
        public void UpdatePhases(int retireLines) {
            for (int i = 0; i < phases.Count; i++) {
                phases[i].RetireLines(retireLines);
            }
        }

        /// <summary>
        /// Clear the phase information.
        /// </summary>
        public void Close() {
            foreach (ImageCache cache in phases) {
                cache.ClearCache();
                cache.ClearDataSource();
            }
            phases.Clear();
        }

        #endregion

        #region Properties

        public ImageCache this[int phaseIndex] {
            get {
                // An index past the end returns null instead of throwing; a negative index still
                // throws.
                if (phaseIndex >= phases.Count) return null;
                return phases[phaseIndex];
            }
        }

        public int NumberOfPhases {
            get {
                return phases.Count;
            }
        }

        #endregion
    }
}
