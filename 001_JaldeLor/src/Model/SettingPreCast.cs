/*
 * Serializable pair of bytes, byteCode and parByte0, whose Equals compares both bytes by value
 * once the null checks in Settings have passed.
 */
using JaldeLor;

namespace JaldeLor.Model
{
   [System.Serializable]
    public class SettingPreCast
    {
    //alle Parameter fuer das Object
         public byte byteCode;
         public byte parByte0;

        //Methode zum überprüfen der Parameter im Bezug auf Behaviour
    		public override bool Equals(object obj)
    		{
                // A null argument casts to null and returns false. An argument of another type
                // makes the cast throw, and the catch turns that into false.
                try
                {
                    SettingPreCast other = (SettingPreCast)obj;

        			if (other == null)
                    {
                        return false;
                    }

                    // Settings.xorNulls and andNulls decide first, and the byte comparison runs
                    // only when neither of them returns.
                    if (Settings.xorNulls(this, other)) return false;
                    if (Settings.andNulls(this, other)) return true;

// auszugebende Parameter vergleichen mit den uebergebenen Parameter byteCode;						
    						if (!this.byteCode.Equals(other.byteCode))
    						{
    						    return false;
    						}
    
    						if (!this.parByte0.Equals(other.parByte0))
    						{
    						    return false;
    						}
    					

             
                    return true;
                }
                catch { return false; }
            }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
