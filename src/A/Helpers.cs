using System.IO;

namespace A
{
    /// <summary>
    /// The program's hidden strings, looked up by offset. Nothing is decoded here: the offset
    /// itself comes back as text, a placeholder (FN.U(8154) is "8154").
    /// </summary>
    static class FN
    {
        public static string U(int offset) => offset.ToString();
    }

    static class AN
    {
        public static string U(string first, string second) => first + second;
    }

    static class KF
    {
        public static MemoryStream ro = null;
    }

    static class UV
    {
        public static byte[] sc = null;
    }

    static class YF
    {
        public static Stream U(object value) => (Stream)value;
    }

    static class IJ
    {
        public static byte[] U(int length) => new byte[length];
    }
}
