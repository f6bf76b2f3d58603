using System;


using System.IO;



namespace Mivoza.Pdf.NetStandard

{
    internal class DomainLayout

    {

        private ConfigTable cipher;



        public DomainLayout(bool encrypt, byte[] key, byte[] iv)

        {

            this.cipher = new ConfigTable();

            this.cipher.UnregisterResource(encrypt, iv, key);

            if (encrypt)

            {

                ChangeTemplate(iv);

            }

        }



        internal byte[] ChangeTemplate(byte[] data)

        {

            return ChangeTemplate(data, 0, data.Length);

        }



        internal byte[] ChangeTemplate(byte[] data, int offset, int count)

        {

            var outputSize = this.cipher.QuoteActivity(count);

            byte[] output = null;

            if (outputSize > 0)

            {

                output = new byte[outputSize];

            }

            else



            {

                outputSize = 0;

            }



            var written = this.cipher.OpenTreeNode(data, offset, count, output, 0);

            return output;

        }



        internal byte[] ViewLine()

        {

            var buffer = new byte[cipher.ReplaceBookmark(0)];

            var length = 0;

            length = cipher.OpenEmulator(buffer, 0);

            if (length != buffer.Length)

            {

                var trimmed = new byte[length];

                Array.Copy(buffer, 0, trimmed, 0, length);

                return trimmed;

            }



            return buffer;

        }



        internal byte[] UnregisterStream(byte[] data)

        {

            using (var stream = new MemoryStream())

            {

                var processed = ChangeTemplate(data, 0, data.Length);

                if (processed != null)

                {
                    switch (processed.Length)

                    {
                        case 0:
                            break;

                        default:

                            stream.Write(processed, 0, processed.Length);

                            break;

                    }

                }

                try

                {

                    var finalBlock = ViewLine();

                    stream.Write(finalBlock, 0, finalBlock.Length);

                }

                catch

                {

                }



                return stream.ToArray();

            }

        }

    }

}
