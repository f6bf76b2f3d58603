/*
 * Drives a QueueContext as a cipher. The constructor sets it up with the mode flag, IV and key.
 * Update feeds data and returns any output ready so far. GetDataFromCipher takes the remaining
 * final output. Encrypt runs one Update and the final step and joins their outputs.
 */
using System;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    internal class TemplateList
    {
        QueueContext m_byteProcessor;
        public TemplateList(bool useAes, byte[] key, byte[] iv)
        {
            this.m_byteProcessor = new QueueContext();

            // The IV goes before the key in this call.
            this.m_byteProcessor.RegisterFunction(useAes, iv, key);

            if (useAes)
            {
                // In AES mode the IV passes through the processor before any caller data, and the
                // output of that call is discarded.
                Update(iv, 0, iv.Length);
            }
        }

        /// <summary>
        /// Passes data through the cipher
        /// </summary>
        /// <param name="src">data</param>
        /// <returns>byte array contains processed data</returns>
        internal byte[] Update(byte[] src)
        {
            return Update(src, 0, src.Length);
        }

        internal byte[] Update(byte[] src, int srcOffset, int len)
        {
            // ProcessControl gives the output size for len input bytes. When it is zero or less,
            // result stays null, null is passed as the output buffer, and null is returned.
            int processed = this.m_byteProcessor.ProcessControl(len);
            byte[] result = null;

            if (processed > 0)
            {
                result = new byte[processed];
            }
            else
            {
                processed = 0;
            }

            int outputLen = this.m_byteProcessor.CloseSolution(src, srcOffset, len, result, 0);
            return result;
        }

        internal byte[] GetDataFromCipher()
        {
            // RegisterBookmark(0) sizes the final output. RemovePath fills the buffer and returns
            // the count written. If that count is smaller, only that many bytes are copied out.
            int buffSize = m_byteProcessor.RegisterBookmark(0);
            byte[] buffer = new byte[buffSize];
            int outputLen = 0;
            outputLen = m_byteProcessor.RemovePath(buffer, 0);
            if (outputLen != buffer.Length)
            {
                byte[] partialBuffer = new byte[outputLen];
                Array.Copy(buffer, 0, partialBuffer, 0, outputLen);

                return partialBuffer;
            }

            return buffer;
        }

        internal byte[] Encrypt(byte[] data)
        {
            using (MemoryStream resultData = new MemoryStream())
            {
                byte[] encryptedData = this.Update(data);

                // Update returns null when no output was ready, so only real output is written.
                if (encryptedData != null && encryptedData.Length > 0)
                {
                    resultData.Write(encryptedData, 0, encryptedData.Length);
                }
                // Any exception from the final step is caught and ignored, so the result then
                // holds only the Update output.
                try
                {
                    byte[] dataFromCipher = this.GetDataFromCipher();

                    resultData.Write(dataFromCipher, 0, dataFromCipher.Length);
                }
                catch
                {
                }
                return resultData.ToArray();
            }
        }
    }
}
