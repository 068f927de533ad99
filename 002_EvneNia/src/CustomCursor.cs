using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace EvneNia
{
    /// <summary>
    /// Class that changes cursor and upon dispose of object returns it to previous state
    /// </summary>
    public sealed class CustomCursor : IDisposable
    {
        /// <summary>
        /// initial cursor state
        /// </summary>
        private readonly Cursor _initialCursor;

        /// <summary>
        /// Private object construction constructs cursor with cursor provided in
        /// input arguments
        /// </summary>
        /// <param name="cursor">cursor that will be displayed upon instantiation</param>
        private CustomCursor(Cursor cursor)
        {
            // The cursor is captured before the change so Dispose can restore whatever was
            // showing, not assume the default.
            _initialCursor = Cursor.Current;
            // Pending messages are pumped first so queued painting and input run before the new
            // cursor takes effect.
            Application.DoEvents();
            Cursor.Current = cursor;
        }

        /// <summary>
        /// Provides instance of CustomCursor that uses Cursor.WaitCursor starting wait
        /// processing.
        /// Set within using scope so that disposal re-establishes the previous cursor.
        /// </summary>
        public static CustomCursor WaitCursor
        {
            // DebuggerHidden keeps the debugger from stepping into this getter.
            [DebuggerHidden]
            get { return new CustomCursor(Cursors.WaitCursor); }
        }

        /// <summary>
        /// Provides instance of CustomCursor that uses Cursor.Default for purpose
        /// to ensure cursor switch back to default cursor type.
        /// </summary>
        public static CustomCursor Default
        {
            // Each access builds a new instance, so every read must be disposed to restore the
            // prior cursor.
            [DebuggerHidden]
            get { return new CustomCursor(Cursors.Default); }
        }

        /// <summary>
        /// removes custom cursor
        /// </summary>
        [DebuggerHidden]
        public void Dispose()
        {
            // Restores only the cursor captured at construction; nested instances must be disposed
            // in reverse order to end on the right one.
            Cursor.Current = _initialCursor;
        }
    }
}
