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
}
