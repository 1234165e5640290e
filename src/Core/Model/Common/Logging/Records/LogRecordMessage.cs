/*
 * Holds the free-text payload of a log record, under JSON key "m".
 */
using Json;

namespace Assets.Core.Model.Common.Logging.Records
{
    public class LogRecordMessage
    {
        [Json("m")]
        public string Message;

    }
}
