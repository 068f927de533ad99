using System;

using JaldeLor;

namespace JaldeLor.Model
{
    /// <summary>
    /// Key made of a type byte and a variant text.
    /// </summary>
    public class TypeVariantPair
    {
        private byte type;
        private string variant;

        public TypeVariantPair(byte type, string variant)
        {
            this.type = type;
            this.variant = variant;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (!(obj is TypeVariantPair)) return false;
            TypeVariantPair p = (TypeVariantPair)obj;
            // A null variant on this side throws when compared.
            if (type.Equals(p.type) && variant.Equals(p.variant))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Hash combines type and variant, so equal pairs hash alike and match as keys in
        /// hashed collections.
        /// </summary>
        public override int GetHashCode()
        {
            return type.GetHashCode() * 31 + (variant == null ? 0 : variant.GetHashCode());
        }

    }

}
