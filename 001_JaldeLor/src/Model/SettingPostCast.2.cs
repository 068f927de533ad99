/*
 * A serializable pair of bytes, a code and one parameter. Two instances are equal when both bytes
 * match.
 */
using System;

namespace JaldeLor.Model
{
	[Serializable()]
	public class SettingPostCast
	{
		public byte byteCode;
		public byte parByte0;
		
		public override bool Equals(object obj)
		{
			try
			{
				SettingPostCast postCast;
				try
				{
					// A null argument casts without error and is then rejected below. An object of
					// another type throws on the cast, which returns false.
					postCast = (SettingPostCast)obj;
				}
				catch
				{
					return false;
				}
				if (postCast == null)
					return false;
			
				// The two Settings null helpers are applied to this object and the argument before
				// the bytes are compared.
				if (Settings.xorNulls(this, postCast))
					return false;
				if (Settings.andNulls(this, postCast))
					return true;
			
				if (!this.byteCode.Equals(postCast.byteCode))
					return false;
				if (!this.parByte0.Equals(postCast.parByte0))
					return false;
			
				return true;
			}
			catch
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

	}
}
