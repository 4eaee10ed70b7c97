/*
 * Lists the error codes a device can return in ACCEPT or END payloads, each paired with a resource
 * key for its message. Codes pass through TryReverse(Endian.Big) here, the same call
 * Command.Analyzer applies to received payloads, so ImageTransfer can compare them byte for byte.
 */
namespace DataTransfer
{
    /// <summary>
    /// エラーコード
    /// </summary>
    public class ErrorStatus : Enumeration<ErrorStatus>
    {
        /// <summary>
        /// リソースファイル用のエラーコード
        /// </summary>
        public byte[] Code { get; private set; }

        /// <summary>
        /// リソースファイル用のエラーコード
        /// </summary>
        public string Resource { get; private set; }

        // コンストラクタも private である必要
        private ErrorStatus(string name, byte[] code, string resource) : base(name)
        {
            // Etc has no code, so the matching loops skip it and it serves only as the fallback
            // status.
            if (code != null)
            {
                Code = code.TryReverse(Endian.Big);
            }
            else
            {
                Code = null;
            }
            Resource = resource;
        }

        /// <summary>
        /// A code of four zero bytes would never match, because ImageTransfer checks DATA_OK first.
        /// </summary>
        public static readonly ErrorStatus Cancel = new ErrorStatus("EEROR_CANCEL", new byte[] { 0x00, 0x00, 0x00, 0x01 }, "DialogTransferCancel");
        public static readonly ErrorStatus Busy = new ErrorStatus("EEROR_BUSY", new byte[] { 0x00, 0x00, 0x00, 0x02 }, "DialogTransferErrorBusy");
        public static readonly ErrorStatus NoSDCard = new ErrorStatus("EEROR_NO_SD_CARD", new byte[] { 0x00, 0x00, 0x00, 0x10 }, "DialogTransferErrorNoSdCard");
        public static readonly ErrorStatus SDCardLock = new ErrorStatus("EEROR_SD_CARD_LOCK", new byte[] { 0x00, 0x00, 0x00, 0x11 }, "DialogTransferErrorSdCardLock");
        public static readonly ErrorStatus SDCardFull = new ErrorStatus("EEROR_SD_CARD_FULL", new byte[] { 0x00, 0x00, 0x00, 0x12 }, "DialogTransferErrorSdCardFull");
        public static readonly ErrorStatus SDCardError = new ErrorStatus("EEROR_SD_CARD_ERROR", new byte[] { 0x00, 0x00, 0x00, 0x13 }, "DialogTransferErrorSdCardWrite");
        public static readonly ErrorStatus Etc = new ErrorStatus("EEROR_ETC", null, "DialogTransferErrorEtc");
    }
}
