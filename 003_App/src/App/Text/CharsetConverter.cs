/*
 * Converts a byte range between two text encodings through Encoding.Convert, while the key
 * wrapping and unwrapping methods throw an exception on every call without using their arguments.
 */
using System;
using System.Text;

namespace App.Text
{
    sealed class CharsetConverter
    {
        public static byte[] WrapKey(byte[] data, byte[] key) { throw new System.Exception(StringDecryptor.DecodeString3(1452861972)); }
        public static byte[] UnwrapKey(byte[] data, byte[] key) { throw new System.Exception(StringDecryptor.GetText(1768585047)); }
        static internal byte[] ConvertEncoding(Encoding source, Encoding target, byte[] bytes, int index, int count, int key1, int key2)
        {
            return Encoding.Convert(source, target, bytes, index, count);
        }
    }
}
