/*
 * Holds settings for one numbered object; the constructor starts it with an empty name, input
 * enabled and the KnxState display mode, and marks it as not in file unless told otherwise.
 */
namespace EvneNia
{
    public class ProxyObject
    {
        public ProxyObject(int obNr, bool notInFile = true)
        {
            KnxObjectNumber = obNr;
            DisplayAlarmState = KnxStateT.KnxState;
            Name = "";
            ActivateInput = true;
            NotInFile = notInFile;
        }

        /// <summary>
        /// Static, so one value is shared by every instance.
        /// </summary>
        public static bool KnxComParam1 { get; set; }
        public int KnxObjectNumber { get; set; }

        public string Name { get; set; }

        public bool ActivateInput { get; set; }

        public KnxStateT DisplayAlarmState { get; set; }

        public bool NotInFile { get; set; }

        public enum KnxStateT
        {
            KnxNone,
            KnxState,
            KnxAlarmState,
        }
    }
}
