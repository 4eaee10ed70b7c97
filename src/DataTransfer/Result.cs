/*
 * Enumerates the outcomes ImageTransfer reports, each with a resource key for its dialog text. Ok,
 * Cancel and Transfer carry empty keys.
 */
namespace DataTransfer
{
    /// <summary>
    /// 転送結果
    /// </summary>
    public class Result : Enumeration<Result>
    {
        /// <summary>
        /// 結果
        /// </summary>
        public string Resource { get; private set; }

        // コンストラクタも private である必要
        private Result(string name, string resource) : base(name)
        {
            Resource = resource;
        }

        public static readonly Result Ok = new Result("RESULT_OK", "");
        /// <summary>
        /// NoResponse1 covers failing to connect or to be accepted in time; NoResponse2 covers a
        /// message timeout during transfer.
        /// </summary>
        public static readonly Result NoResponse1 = new Result("RESULT_NO_RESPONSE1", "DialogTransferErrorNoResponse1");
        public static readonly Result NoResponse2 = new Result("RESULT_NO_RESPONSE2", "DialogTransferErrorNoResponse2");
        public static readonly Result Error = new Result("RESULT_ERROR", "DialogTransferError");
        public static readonly Result Complete = new Result("RESULT_COMPLETE", "DialogTransferSuccess");
        public static readonly Result Cancel = new Result("RESULT_CANCEL", "");

        public static readonly Result Transfer = new Result("RESULT_TRANSFER", "");
    }
}
