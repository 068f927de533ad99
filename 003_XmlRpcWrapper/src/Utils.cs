/*
 * Turns native XmlRpc++ values into managed objects by reading them through pointers.
 * XmlRpcValueToObject switches on the value's type tag and hands each kind to a converter. Arrays
 * go through XmlRpcArrayToObjectArray, which calls back into XmlRpcValueToObject for every
 * element, so nested native arrays become nested object[] trees.
 */
namespace XmlRpcWrapper
{
    using System;
    using System.Text;

    internal partial class Utils
    {
        /// <summary>
        /// Convert an std::string to a .NET string
        /// Reason to implement this: the std::string default copy constructor causes
        /// some object slicing, the values are not stripped of the extra bytes that
        /// are used by the aligned memory allocator. This breaks the ToString method
        /// called on the resulting .NET string.
        /// </summary>
        public unsafe static string CppStringToSystemString(std.CppString* s)
        {
            // Decodes exactly size() bytes starting at c_str() as UTF-8, so embedded zero bytes
            // are kept and nothing past the string's length is read.
            string result = new string((sbyte*)s->c_str(), 0, (int)s->size(), _utf8Encoding);
            
            return result;
        }

        public unsafe static object XmlRpcValueToObject(XmlRpc.XmlRpcValue* v)
        {   
            object result;
            switch (v->getType())
            {
                case XmlRpc.XmlRpcValueType.TypeBoolean:
                    result = v->scopy_asBool();
                    break;
                case XmlRpc.XmlRpcValueType.TypeInt:
                    result = v->scopy_asInt();
                    break;
                case XmlRpc.XmlRpcValueType.TypeDouble:
                    result = v->scopy_asDouble();
                    break;
                case XmlRpc.XmlRpcValueType.TypeString:
                    result = CppStringToSystemString(v->asStringRef());
                    break;
                case XmlRpc.XmlRpcValueType.TypeDateTime:         
                    result = XmlRpcTimeToDateTime(v->asTimeRef());
                    break;
                case XmlRpc.XmlRpcValueType.TypeBase64:
                    result = XmlRpcBinaryToByteArray(v->asBinaryRef());
                    break;
                case XmlRpc.XmlRpcValueType.TypeArray:
                    result = XmlRpcArrayToObjectArray(v);
                    break;
                case XmlRpc.XmlRpcValueType.TypeStruct:
                    result = XmlRpcStructToDictionary(v->asStructRef());
                    break;
                // TypeInvalid and any unlisted tag give null instead of throwing.
                case XmlRpc.XmlRpcValueType.TypeInvalid:
                default:
                    result = null;
                    break;

            }

            return result;
        }

        private unsafe static object[] XmlRpcArrayToObjectArray(XmlRpc.XmlRpcValue* xmlArray)
        {
            object[] result = null;

            uint size = (uint)xmlArray->size();
            result = new object[size];

            for (uint i = 0; i < size; ++i)
            {
                // Each element is converted by a recursive call, so an array of arrays becomes
                // nested object[]. Each nesting level adds one managed stack frame pair.
                result[i] = XmlRpcValueToObject(&(*xmlArray)[(int)i]);
            }

            return result;
        }

        private unsafe static byte[] XmlRpcBinaryToByteArray(std.CppByteBuffer* xmlBinary)
        {
            byte[] result = null;

            result = new byte[xmlBinary->size()];

            // Copies one byte at a time through the buffer's indexer, and size() is read again on
            // every iteration.
            for (uint i = 0; i < xmlBinary->size(); ++i)
            {
                result[i] = *(*xmlBinary)[i];
            }

            return result;
        }

        /// <summary>
        /// The parameterless UTF8Encoding writes no byte order mark and does not throw on invalid
        /// bytes; it replaces them with U+FFFD. One shared instance serves every call.
        /// </summary>
        private static Encoding _utf8Encoding = new UTF8Encoding();
    }

}
