// Stand-in for the Conversive.PHPSerializationLibrary (not served here): Deserialize reads PHP's
// serialize() format. Arrays with the keys 0..n-1 in order become an ArrayList, other arrays a Hashtable;
// strings, integers (int, or long when larger), floats (double), booleans and null (N;) as themselves.
// The N of s:N:"..."; is the UTF-8 byte length, and a wrong N throws, so callers can repair and retry.
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace Conversive.PHPSerializationLibrary
{
    public class Serializer
    {
        private byte[] data;
        private int pos;

        /// <summary>Parses a PHP-serialized value; throws FormatException when the text is not one.</summary>
        public object Deserialize(string text)
        {
            data = Encoding.UTF8.GetBytes(text);
            pos = 0;
            return ReadValue();
        }

        private object ReadValue()
        {
            if (pos >= data.Length) throw Fail();
            char type = (char)data[pos++];
            if (type == 'N')
            {
                Expect(";");
                return null;
            }
            Expect(":");
            switch (type)
            {
                case 'b':
                    return ReadUntil(';') == "1";
                case 'i':
                    long number = long.Parse(ReadUntil(';'), CultureInfo.InvariantCulture);
                    return number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : number;
                case 'd':
                    string real = ReadUntil(';');
                    return real == "INF" ? double.PositiveInfinity : real == "-INF" ? double.NegativeInfinity : real == "NAN" ? double.NaN
                        : double.Parse(real, NumberStyles.Float, CultureInfo.InvariantCulture);
                case 's':
                    int length = int.Parse(ReadUntil(':'), CultureInfo.InvariantCulture);
                    Expect("\"");
                    if (length < 0 || length > data.Length - pos) throw Fail();
                    string value = Encoding.UTF8.GetString(data, pos, length);
                    pos += length;
                    Expect("\";");
                    return value;
                case 'a':
                    int count = int.Parse(ReadUntil(':'), CultureInfo.InvariantCulture);
                    Expect("{");
                    ArrayList list = new ArrayList();
                    Hashtable table = new Hashtable();
                    for (int i = 0; i < count; i++)
                    {
                        object key = ReadValue();
                        object item = ReadValue();
                        if (!(key is int index && index == i)) list = null;
                        list?.Add(item);
                        table[key] = item;
                    }
                    Expect("}");
                    return list ?? (object)table;
                default:
                    throw Fail();
            }
        }

        private string ReadUntil(char end)
        {
            int stop = Array.IndexOf(data, (byte)end, pos);
            if (stop < 0) throw Fail();
            string part = Encoding.UTF8.GetString(data, pos, stop - pos);
            pos = stop + 1;
            return part;
        }

        private void Expect(string expected)
        {
            foreach (char c in expected)
                if (pos >= data.Length || data[pos++] != c) throw Fail();
        }

        private FormatException Fail()
        {
            return new FormatException("Not PHP-serialized data at byte " + pos + ".");
        }
    }
}
