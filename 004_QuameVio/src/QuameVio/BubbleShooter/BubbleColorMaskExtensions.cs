/*
 * Bit operations over BubbleColorMask flags: testing, counting, removing, splitting and
 * enumerating colors. Counting and power-of-two checks work on the raw bits, while IsEverything
 * compares against the OR of all enum values, read once and cached. BubbleColorMaskEnumerable
 * yields set bits from lowest to highest and stops once as many bits as GetLength counted have
 * been produced.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter {

    /// <summary>
    /// Each call to GetInstance returns its own instance holding the mask, so enumerations
    /// of different masks do not affect each other.
    /// </summary>
    public class BubbleColorMaskEnumerable : IEnumerable<BubbleColorMask> {

        private BubbleColorMask s_bubbleColorMask;
        static readonly BubbleColorMaskEnumerable instance = new BubbleColorMaskEnumerable();
        
        private BubbleColorMaskEnumerable() { }
        public static BubbleColorMaskEnumerable GetInstance(BubbleColorMask mask) {
            BubbleColorMaskEnumerable enumerable = new BubbleColorMaskEnumerable();
            enumerable.s_bubbleColorMask = mask;
            return enumerable;
        }

        /// <summary>
        /// Shifts a one-bit probe left from 1 and stops after length hits, so higher bits are never
        /// tested. Mask 0b1010 counts 2: probe 1 misses, 2 hits, 4 misses, 8 hits, then it stops.
        /// An empty mask yields nothing.
        /// </summary>
        public IEnumerator<BubbleColorMask> GetEnumerator() {
            int color = 1;
            int length = s_bubbleColorMask.GetLength();
            for (int i = 0; i < length; color <<= 1) {
                if (s_bubbleColorMask.IsColor(color)) {
                    yield return ((BubbleColorMask)color);
                    ++i;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }

    public static class BubbleColorMaskExtensions {

        /// <summary>
        /// True only when every bit of color is set, so a multi-color argument needs all of them; a
        /// zero color always passes.
        /// </summary>
        public static bool IsColor(this BubbleColorMask thisMask, BubbleColorMask color) {
            return (thisMask & color) == color;
        }

        public static bool IsColor(this BubbleColorMask thisMask, int color) {
            return ((int)thisMask & color) == color;
        }

        public static bool HasAtLeastOneColor(this BubbleColorMask thisMask, BubbleColorMask colors) {
            return !((thisMask & colors) == BubbleColorMask.colorless);
        }

        public static bool HasColor(this BubbleColorMask thisMask) {
            return !(thisMask == BubbleColorMask.colorless);
        }
        
        /// <summary>
        /// Returns the cleared mask; the caller's variable keeps its old value unless reassigned.
        /// </summary>
        public static BubbleColorMask RemoveColor(this BubbleColorMask thisMask, BubbleColorMask colorToRemove){
            thisMask &= ~colorToRemove;
            return thisMask;
        }

        /// <summary>
        /// Clears the lowest set bit per pass, so 0b1011 takes three passes and returns 3.
        /// </summary>
        public static int GetLength(this BubbleColorMask thisMask) {
            BubbleColorMask mask = thisMask;
            int length = 0;
            while (mask > BubbleColorMask.colorless) {
                mask &= (mask - 1);
                ++length;
            }

            return length;
        }

        public static bool HasMultipleColors(this BubbleColorMask thisMask) {
            return thisMask != 0 && !IsPowerOfTwo(thisMask);
        }

        public static bool IsSingleColor(this BubbleColorMask thisMask) {
            return thisMask != 0 && IsPowerOfTwo(thisMask);
        }

        public static bool IsEverything(this BubbleColorMask thisMask) {
            BubbleColorMask everything = BubbleColorMask.colorless;
            foreach (BubbleColorMask color in GetValues()){
                everything |= color;
            }
            return thisMask == everything;
        }
        
        /// <summary>
        /// Filled on first call and then shared; every caller receives the same array instance.
        /// </summary>
        static Array s_enumCache;
        public static Array GetValues() {
            if (s_enumCache == null) {
                s_enumCache = Enum.GetValues(typeof(BubbleColorMask));
            }
            return s_enumCache;
        }

        /// <summary>
        /// x &amp; (x - 1) clears the lowest set bit, so a zero result means exactly one bit: 8
        /// &amp; 7 is 0, 6 &amp; 5 is 4.
        /// </summary>
        public static bool IsPowerOfTwo(this BubbleColorMask thisMask) {
            return thisMask != 0 && (thisMask & (thisMask - 1)) == 0;
        }

        /// <summary>
        /// Checks only these six colors, in this fixed order regardless of bit value; any other
        /// bits are ignored.
        /// </summary>
        public static BubbleColorMask[] Split(this BubbleColorMask maskToSplit) {
            List<BubbleColorMask> colorsFound = new List<BubbleColorMask>();
            
            if ((maskToSplit & BubbleColorMask.blue) != 0) {
                colorsFound.Add(BubbleColorMask.blue);
            }
            if ((maskToSplit & BubbleColorMask.green) != 0) {
                colorsFound.Add(BubbleColorMask.green);
            }
            if ((maskToSplit & BubbleColorMask.purple) != 0) {
                colorsFound.Add(BubbleColorMask.purple);
            }
            if ((maskToSplit & BubbleColorMask.red) != 0) {
                colorsFound.Add(BubbleColorMask.red);
            }
            if ((maskToSplit & BubbleColorMask.teal) != 0) {
                colorsFound.Add(BubbleColorMask.teal);
            }
            if ((maskToSplit & BubbleColorMask.yellow) != 0) {
                colorsFound.Add(BubbleColorMask.yellow);
            }

            return colorsFound.ToArray();
        }
        
        /// <summary>
        /// Enumeration is lazy and reads the mask captured at this call.
        /// </summary>
        public static IEnumerable<BubbleColorMask> GetEnumerable(this BubbleColorMask thisMask) {
            return BubbleColorMaskEnumerable.GetInstance(thisMask);
        }
    }
}
