/*
 * Holds one PGN number and its bit-field parameters, each stored under a unique name, so a
 * received frame can be decoded field by field. Parameters are added once per name, read back by
 * name in insertion order, and removed singly or cleared all at once.
 */
using System;
using System.Collections.Generic;

namespace VallaTor
{
    internal class PGN
    {
        public uint pgn { get; set; }
        /// <summary>
        /// Parameters kept in insertion order; names stay unique because AddParameter skips any
        /// name already present.
        /// </summary>
        private List<Parameter> param = new List<Parameter>();

        public PGN(uint NewPGN)
        {
            pgn = NewPGN;
            param = new List<Parameter>();
        }

        public List<string> GetParameterListing()
        {
            List<string> list = new List<string>();
            foreach (Parameter p in param)
            {
                list.Add(p.Name);
            }
            return list;
        }

        public Parameter GetParameter(string name)
        {
            foreach (Parameter p in param)
            {
                if (name == p.Name)
                    return p;
            }
            return null;
        }

        /// <summary>
        /// A name already in the list is ignored, so the first definition wins; the values are
        /// stored as given, with no range checks.
        /// </summary>
        public void AddParameter(string name, UInt16 startbit, UInt16 length, double multiplier, int offset)
        {
            if (!ParameterExist(name))
            {
                Parameter p = new Parameter();
                p.Name = name;
                p.StartBit = startbit;
                p.Length = length;
                p.Multiplier = multiplier;
                p.Offset = offset;
                if (param != null)
                    param.Add(p);
            }
        }

        /// <summary>
        /// The break after removal is required, because changing the list inside the foreach would
        /// throw on the next iteration.
        /// </summary>
        public void RemoveParameter(string name)
        {
            foreach (Parameter p in param)
            {
                if (p.Name == name)
                {
                    param.Remove(p);
                    break;
                }
            }
        }

        /// <summary>
        /// Replaces the list with a new empty one instead of emptying the existing one.
        /// </summary>
        public void ClearList()
        {
            param = new List<Parameter>();
        }

        /// <summary>
        /// Compares names exactly, so names differing only in case count as different parameters.
        /// </summary>
        private bool ParameterExist(string name)
        {
            foreach (Parameter p in param)
            {
                if (p.Name == name)
                    return true;
            }
            return false;
        }
    }
}
