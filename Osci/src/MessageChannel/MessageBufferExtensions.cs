using System.Linq;
using System.ServiceModel.Channels;
using System.IO;


namespace Osci.MessageChannel
{
    static class MessageBufferExtensions
    {
        /// <summary>
        /// Indicates whether the <see cref="MessageBuffer" /> is null or empty.
        /// </summary>
        /// <param name="buffer">
        /// The buffer.
        /// </param>
        /// <returns>
        /// True if the buffer is null or empty; otherwise false.
        /// </returns>
        public static bool IsNullOrEmpty(this MessageBuffer buffer)
        {
            if (buffer == null)
            {
                return true;
            }

            // Creating a message from the buffer leaves the buffer reusable, and the copy is
            // closed right after the check.
            var message = buffer.CreateMessage();
            bool isEmpty = message.IsEmpty;
            message.Close();

            return isEmpty;
        }


        public static void WriteMessage(this MessageBuffer buffer, out byte[] bytes)
        {
            if (buffer == null)
            {
                bytes = null;
                return;
            }

            using (var stream = new MemoryStream())
            {
                buffer.WriteMessage(stream);
                // ToArray copies the whole stream regardless of Position, and works after Mono's
                // WriteMessage has closed the stream.
                bytes = stream.ToArray();
            }
        }
    }
}
