/*
 * Holds a two-byte setting, byteCode plus parByte0, whose equality compares both bytes.
 */
using System;
using System.Windows.Forms;
using EIBA.Interop.EtecDOM;
using JaldeLor.Controller.Events;
using JaldeLor.Controller.Events.Args;
using JaldeLor.Model.EnOcean_Semantics;

namespace JaldeLor.Model
{
   [Serializable]
   public class SettingPostCast
   {
      public byte byteCode;
      public byte parByte0;

      /// <summary>
      /// A null or non-SettingPostCast argument gives false, since the failed cast is caught;
      /// otherwise both bytes must match, and any exception along the way also yields false.
      /// </summary>
      public override bool Equals(object obj)
      {
         try
         {
            SettingPostCast other = null;
            try { other = (SettingPostCast)obj; }
            catch { return false; }
            if (other == null) return false;
            if (Settings.xorNulls(this, other)) return false;
            if (Settings.andNulls(this, other)) return true;

            if (!this.byteCode.Equals(other.byteCode)) return false;
            if (!this.parByte0.Equals(other.parByte0)) return false;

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
