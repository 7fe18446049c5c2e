/*
 * Wraps one Index string, set by the constructor or directly.
 */
using System;

namespace DalleMex.Transformation
{
    public class HNIndex
    {
        public string Index;

        public HNIndex() { }

        public HNIndex(string Index)
        {
            this.Index = Index;
        }
    }
}
