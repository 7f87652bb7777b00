/*
 * Pairs one logged status line with its reprint data, which is null for entries that cannot be
 * reprinted.
 */
namespace BrowserPrinting
{
    //Data container for Print Status
    class StatusDataInfo
    {
        public string statusText = string.Empty;
        public PrilaTro.ReprintDataInfo reprintData = null;

        public StatusDataInfo(string text, PrilaTro.ReprintDataInfo data)
        {
            statusText = text;
            reprintData = data;
        }
    }
}
