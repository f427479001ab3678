using System;
using System.Collections.Generic;

namespace Brivatec.Sdk.Spatial
{
    public sealed class Point : IEquatable<Point>
    {
        /// <summary>
        /// Order is longitude first, then latitude, in the GeoJSON "Point" layout that the type
        /// field names.
        /// </summary>
        public double[] coordinates;
        public readonly string type = "Point";

        public Point() {
            coordinates = new double[2];
        }

        public Point(double longitude, double latitude)
        {
            coordinates = new[] {longitude, latitude};
        }

        public bool Equals(Point other) {
            // Compares exact doubles, so values that differ by rounding are not equal.
            return coordinates[0] == other.coordinates[0] && coordinates[1] == other.coordinates[1];
        }

        private void AOTCodeGeneration() {
            List<double> list = new List<double>();
        }
    }
}
