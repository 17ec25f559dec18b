/*
 * Formats log4net events as CSV rows. Each row opens with a quote, the newfield and endrow pattern
 * tokens close and reopen quoted fields around semicolons, and quotes inside values are doubled.
 * The header is returned only while the target file does not exist yet.
 */
using System;
using System.IO;
using log4net.Core;
using log4net.Layout;
using log4net.Util;

namespace CyteNor.Core.Logger.log4netConfig.Layout
{
    public class CsvPatternLayout : PatternLayout
    {
        private string CheminDuFichierDeLogs { get; set; }
        private string HeaderFichier { get; set; }
        
        /// <summary>
        /// Returns HeaderFichier only while the file at CheminDuFichierDeLogs is missing. Once the
        /// file has been seen, LogFileExist stays true and the header is empty from then on. The
        /// lock is static, so all instances share it.
        /// </summary>
        public override string Header
        {
            get
            {
                string vHeader = string.Empty;
                lock (_lockHeader)
                {
                    if (!LogFileExist)
                    {
                        if (File.Exists(CheminDuFichierDeLogs))
                        {
                            LogFileExist = true;
                        }
                        else
                        {
                            vHeader = HeaderFichier;
                        }
                    }

                }
                return vHeader;
            }
            set { HeaderFichier = value; }
        }

        public bool LogFileExist { get; set; }

        public CsvPatternLayout(string filePath)
        {
            CheminDuFichierDeLogs = filePath;
        }

        public override void ActivateOptions()
        {
            AddConverter("newfield", typeof (NewFieldConverter));
            AddConverter("endrow", typeof(EndRowConverter));
            base.ActivateOptions();
        }

        /// <summary>
        /// For example, the pattern %message%newfield%level%endrow writes "text";"INFO" followed by
        /// a line break.
        /// </summary>
        public override void Format(TextWriter writer, LoggingEvent loggingEvent)
        {
            var csvTextWriter = new CsvTextWriter(writer);
            csvTextWriter.WriteQuote();
            base.Format(csvTextWriter, loggingEvent);
        }

        static readonly object _lockHeader = new object();

        public class CsvTextWriter : TextWriter
        {
            private readonly TextWriter _textWriter;

            public override System.Text.Encoding Encoding
            {
                get { return _textWriter.Encoding; }
            }

            public CsvTextWriter(TextWriter textWriter)
            {
                _textWriter = textWriter;
            }

            /// <summary>
            /// Doubles each quote, so say "hi" becomes say ""hi"". The base TextWriter routes
            /// string writes through this method. WriteQuote writes to the inner writer directly,
            /// so field delimiters stay single.
            /// </summary>
            public override void Write(char value)
            {
                _textWriter.Write(value);
                if (value == '"')
                    _textWriter.Write(value);
            }

            public void WriteQuote()
            {
                _textWriter.Write('"');
            }
        }

        public class EndRowConverter : PatternConverter
        {
            protected override void Convert(TextWriter writer, object state)
            {
                var csvWriter = writer as CsvTextWriter;
                if (csvWriter != null)
                    csvWriter.WriteQuote();
                writer.WriteLine();
            }
        }

        public class NewFieldConverter : PatternConverter
        {
            protected override void Convert(TextWriter writer, object state)
            {
                var csvWriter = writer as CsvTextWriter;
                if (csvWriter != null)
                    csvWriter.WriteQuote();
                writer.Write(';');
                if (csvWriter != null)
                    csvWriter.WriteQuote();
            }
        }
    }
}
