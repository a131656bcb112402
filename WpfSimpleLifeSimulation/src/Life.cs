/*
 * Holds one creature's traits, health, age and grid cell, plus a trait distance between two
 * creatures.
 */
using System;

namespace WpfSimpleLifeSimulation
{
    /// <summary>
    /// Represents the status of a life
    /// </summary>
    public sealed class Life : IComparable<Life>
    {
        public int Age;
        public int Strength;
        public int Speed;
        public int Resistence;
        public int Health;

        public int X;
        public int Y;

        /// <summary>
        /// Sums the absolute trait differences, so the result is never negative: 10, 20, 30 against
        /// 15, 20, 25 gives 10.
        /// </summary>
        public int CompareTo(Life otherLife)
        {
            return Math.Abs(this.Resistence - otherLife.Resistence)
                    + Math.Abs(this.Strength - otherLife.Strength)
                    + Math.Abs(this.Speed - otherLife.Speed);
        }
    }
}
