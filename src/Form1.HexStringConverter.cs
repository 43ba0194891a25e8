/*
 * Holds the CAN bus baud rate and two 29-bit-range frame IDs as shared static fields, next to a
 * nested helper that turns hexadecimal text into bytes. The helper reads two characters at a time
 * from startSymbol onward, which lets callers skip a prefix.
 */
using System;
using System.Windows.Forms;

namespace Test
{
    public partial class Form1 : Form
    {
        private static int m_BaudRate = 500; //Скорость CAN-шины
        private static int Sender_ID = 0x18DA21F1;
        private static int Receive_ID = 0x18DAF121;

        private static class HexStringConverter
        {
            /// <summary>
            /// Конвертирует строку 16-ной записи в массив байт
            /// </summary>
            /// <param name="HexString">Входная строка</param>
            /// <param name="startSymbol">Стартовый символ при конвертации строки (обычно их 2)</param>
            /// <returns>Массив байт</returns>
            public static byte[] ToByteArray(String HexString, Int32 startSymbol)
            {
                var NumberChars = HexString.Length;
                // Result length comes from the characters after the prefix, e.g. "0x1A2B" with
                // startSymbol 2 gives (6-2)/2 = 2 bytes.
                byte[] bytes = new byte[(NumberChars - startSymbol) / 2];
                int i = startSymbol;

                while (i < NumberChars)

                    try
                    {
                        // Each pair is written to slot (i-startSymbol)/2, so "1A" goes to slot 0
                        // as 26 and "2B" to slot 1 as 43.
                        bytes[(i - startSymbol) / 2] = Convert.ToByte(HexString.Substring(i, 2), 16);
                        i = i + 2;
                    }
                    catch
                    {
                        // When a pair does not parse, the loop shifts one character and parses the
                        // next pair instead.
                        i = i + 1;
                        bytes[(i - startSymbol) / 2] = Convert.ToByte(HexString.Substring(i, 2), 16);
                        i = i + 2;
                    }
                return bytes;
            }
        }
    }
}
