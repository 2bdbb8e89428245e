namespace ZALNOZA
{
    // What IToPdfService.ToPdfAsync gives: the PDF's full path, or the error message when IsError.
    public class ToFileResult
    {
        /// <summary>
        /// Immutable. Both values are fixed at construction.
        /// </summary>
        public ToFileResult(bool isError, string result)
        {
            IsError = isError;
            Result = result;
        }

        public bool IsError { get; }
        public string Result { get; }
    }
}
