/*
 * Keeps editor-wide state in static fields, so every caller reads and writes the same values: an
 * object held after cut or copy for a later paste, grid spacing and snapping options, and one
 * shared presenter. Values last only while the process runs and start as null, zero or false until
 * assigned.
 */
using System;

namespace VallaTor
{
    public static class userResources
    {
        private static Object _PasteObj = null;
        private static int _GridXSpacing;
        private static int _GridYSpacing;
        private static bool _MakeSpacingSame = false;
        private static bool _snapToGrid;
        /// <summary>
        /// Stays null until a caller assigns BasePresenter, so any read before that returns null.
        /// </summary>
        private static IBasePresenter _presenter = null;


        /// <summary>
        /// Temperary holds copy/cut object
        /// </summary>
        public static Object pasteObject
        {
            get { return _PasteObj; }
            set { _PasteObj = value; }
        }

        public static int GridXSpacing 
        {
            get { return _GridXSpacing; } 
            set { _GridXSpacing = value; }
        }
        public static int GridYSpacing 
        { 
            get{ return _GridYSpacing; } 
            set{ _GridYSpacing = value;} 
        }
        public static bool MakeSpacingSame 
        {
            get { return _MakeSpacingSame; } 
            set { _MakeSpacingSame = value; } 
        }
        public static bool SnapToGrid 
        {
            get { return _snapToGrid; } 
            set { _snapToGrid = value; } 
        }

        public static IBasePresenter BasePresenter
        {
            get { return _presenter; }
            set { _presenter = value; }
        }
    }
}
