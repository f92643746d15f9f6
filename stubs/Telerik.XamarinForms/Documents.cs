// Stand-in for Telerik Document Processing (Telerik.Windows.Documents): the PDF import that the
// PDF viewer shows. A document keeps the PDF's bytes.
using System;
using System.IO;
using System.Text;

namespace Telerik.Windows.Documents.Fixed.Model
{
    public class RadFixedDocument
    {
        internal RadFixedDocument(byte[] data)
        {
            Data = data;
        }

        /// <summary>The PDF file.</summary>
        public byte[] Data { get; }
    }
}

namespace Telerik.Windows.Documents.Fixed.FormatProviders.Pdf
{
    using Telerik.Windows.Documents.Fixed.Model;

    public class PdfFormatProvider
    {
        /// <summary>Reads a whole PDF file from the stream.</summary>
        public RadFixedDocument Import(Stream input)
        {
            using (var buffer = new MemoryStream())
            {
                input.CopyTo(buffer);
                var data = buffer.ToArray();
                if (data.Length < 5 || Encoding.ASCII.GetString(data, 0, 5) != "%PDF-")
                {
                    throw new NotSupportedException("The stream doesn't hold a PDF file.");
                }
                return new RadFixedDocument(data);
            }
        }
    }
}

// Imported by the parts; nothing from it is used.
namespace Telerik.Windows.Documents.Common.FormatProviders { internal static class ImportedNamespace { } }
