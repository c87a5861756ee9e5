// Stand-in for the Itenso.Rtf library (not served): only the types RrfToHtml/RtfConverter.cs uses.
// Parsing finds the root group; the HTML conversion is handed on to RtfPipe (global::RtfPipe.Rtf.ToHtml).
using System;
using System.IO;
using System.Text;

namespace Itenso.Rtf
{
    /// <summary>A group of RTF text, braces included.</summary>
    public interface IRtfGroup
    {
        string Text { get; }
    }

    /// <summary>An interpreted RTF document, ready to be converted.</summary>
    public interface IRtfDocument
    {
        string Rtf { get; }
    }

    public interface IRtfSource
    {
        string Text { get; }
    }

    public interface IRtfParserListener
    {
        void ParseBegin();

        void GroupParsed(IRtfGroup group);

        void ParseEnd();
    }

    public interface IRtfInterpreterSettings
    {
    }

    public interface IRtfInterpreterListener
    {
        void DocumentBuilt(IRtfDocument document);
    }
}

namespace Itenso.Rtf.Support
{
    public class RtfSource : IRtfSource
    {
        public RtfSource(Stream stream)
        {
            // Latin-1 keeps every byte as one char; RTF escapes anything beyond 7 bits itself.
            using (StreamReader reader = new StreamReader(stream, Encoding.GetEncoding(28591), false, 4096, true))
            {
                Text = reader.ReadToEnd();
            }
        }

        public RtfSource(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public static class RtfInterpreterTool
    {
        public static IRtfDocument BuildDoc(IRtfGroup rtfGroup, IRtfInterpreterSettings settings, params IRtfInterpreterListener[] listeners)
        {
            // Nothing is interpreted here: the document keeps only the root group's RTF text,
            // where Itenso's interpreter builds font and color tables and visual content that
            // listeners can inspect.
            IRtfDocument doc = new Itenso.Rtf.Interpreter.RtfDocument(rtfGroup.Text);
            if (listeners != null)
            {
                foreach (IRtfInterpreterListener listener in listeners)
                {
                    if (listener != null)
                    {
                        listener.DocumentBuilt(doc);
                    }
                }
            }
            return doc;
        }

        public static IRtfDocument BuildDoc(string rtfText)
        {
            Itenso.Rtf.Parser.RtfParserListenerStructureBuilder builder = new Itenso.Rtf.Parser.RtfParserListenerStructureBuilder();
            Itenso.Rtf.Parser.RtfParser parser = new Itenso.Rtf.Parser.RtfParser(builder);
            parser.IgnoreContentAfterRootGroup = true;
            parser.Parse(new RtfSource(rtfText));
            return BuildDoc(builder.StructureRoot, new Itenso.Rtf.Interpreter.RtfInterpreterSettings());
        }
    }
}

namespace Itenso.Rtf.Parser
{
    internal class RtfGroup : IRtfGroup
    {
        public RtfGroup(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public class RtfParser
    {
        private readonly System.Collections.Generic.List<IRtfParserListener> listeners = new System.Collections.Generic.List<IRtfParserListener>();

        public RtfParser(params IRtfParserListener[] listeners)
        {
            this.listeners.AddRange(listeners);
        }

        public bool IgnoreContentAfterRootGroup { get; set; }

        public void AddParserListener(IRtfParserListener listener)
        {
            listeners.Add(listener);
        }

        /// <summary>
        /// Finds the root group: from the first '{' to its matching '}', skipping escaped braces.
        /// Text after it is an error unless IgnoreContentAfterRootGroup is set.
        /// </summary>
        public void Parse(IRtfSource source)
        {
            string text = source.Text;
            foreach (IRtfParserListener listener in listeners)
            {
                listener.ParseBegin();
            }
            int start = text.IndexOf('{');
            if (start < 0 || text.Substring(0, start).Trim().Length > 0)
            {
                throw new InvalidDataException("RTF text must start with a group '{'");
            }
            int depth = 0;
            int end = -1;
            for (int i = start; i < text.Length && end < 0; i++)
            {
                char c = text[i];
                if (c == '\\')
                {
                    i++;
                }
                else if (c == '{')
                {
                    depth++;
                }
                else if (c == '}')
                {
                    depth--;
                    if (depth == 0)
                    {
                        end = i;
                    }
                }
            }
            if (end < 0)
            {
                throw new InvalidDataException("RTF group is not closed");
            }
            if (!IgnoreContentAfterRootGroup && text.Substring(end + 1).Trim('\0', ' ', '\r', '\n', '\t').Length > 0)
            {
                throw new InvalidDataException("content after the root group");
            }
            IRtfGroup group = new RtfGroup(text.Substring(start, end - start + 1));
            foreach (IRtfParserListener listener in listeners)
            {
                // Each listener gets the whole root group in a single GroupParsed call; Itenso's
                // parser listeners instead hear of every group, tag and text as the parser meets
                // them.
                listener.GroupParsed(group);
            }
            foreach (IRtfParserListener listener in listeners)
            {
                listener.ParseEnd();
            }
        }
    }

    public class RtfParserListenerStructureBuilder : IRtfParserListener
    {
        public IRtfGroup StructureRoot { get; private set; }

        public void ParseBegin()
        {
            StructureRoot = null;
        }

        public void GroupParsed(IRtfGroup group)
        {
            StructureRoot = group;
        }

        public void ParseEnd()
        {
        }
    }

    public class RtfParserListenerFileLogger : IRtfParserListener
    {
        private readonly string fileName;

        public RtfParserListenerFileLogger(string fileName)
        {
            this.fileName = fileName;
        }

        public void ParseBegin()
        {
            // The log holds three lines per parse here, while Itenso's file logger writes an entry
            // for every parser event.
            File.WriteAllText(fileName, "parse begin" + Environment.NewLine);
        }

        public void GroupParsed(IRtfGroup group)
        {
            File.AppendAllText(fileName, "root group: " + group.Text.Length + " chars" + Environment.NewLine);
        }

        public void ParseEnd()
        {
            File.AppendAllText(fileName, "parse end" + Environment.NewLine);
        }
    }
}

namespace Itenso.Rtf.Interpreter
{
    internal class RtfDocument : IRtfDocument
    {
        public RtfDocument(string rtf)
        {
            Rtf = rtf;
        }

        public string Rtf { get; private set; }
    }

    public class RtfInterpreterSettings : IRtfInterpreterSettings
    {
    }

    public class RtfInterpreterListenerFileLogger : IRtfInterpreterListener
    {
        private readonly string fileName;

        public RtfInterpreterListenerFileLogger(string fileName)
        {
            this.fileName = fileName;
        }

        public void DocumentBuilt(IRtfDocument document)
        {
            File.AppendAllText(fileName, "document built: " + document.Rtf.Length + " chars of RTF" + Environment.NewLine);
        }
    }
}

namespace Itenso.Rtf.Converter.Image
{
    public class RtfVisualImageAdapter
    {
        public RtfVisualImageAdapter(System.Drawing.Imaging.ImageFormat targetFormat)
        {
            TargetFormat = targetFormat;
        }

        public System.Drawing.Imaging.ImageFormat TargetFormat { get; private set; }
    }

    public class RtfImageConvertSettings
    {
        public RtfImageConvertSettings(RtfVisualImageAdapter imageAdapter)
        {
            ImageAdapter = imageAdapter;
        }

        public RtfVisualImageAdapter ImageAdapter { get; private set; }

        public bool ScaleImage { get; set; }
    }

    /// <summary>
    /// Converts no picture: RtfPipe embeds them in the HTML itself, in their own format.
    /// </summary>
    public class RtfImageConverter : IRtfInterpreterListener
    {
        public RtfImageConverter(RtfImageConvertSettings settings)
        {
        }

        public void DocumentBuilt(IRtfDocument document)
        {
        }
    }
}

namespace Itenso.Rtf.Converter.Html
{
    public enum RtfHtmlConvertScope
    {
        All,
        Content
    }

    public class RtfHtmlConvertSettings
    {
        public RtfHtmlConvertSettings()
        {
            ConvertScope = RtfHtmlConvertScope.All;
        }

        public RtfHtmlConvertScope ConvertScope { get; set; }
    }

    public class RtfHtmlConverter
    {
        private readonly IRtfDocument document;
        private readonly RtfHtmlConvertSettings settings;

        public RtfHtmlConverter(IRtfDocument document, RtfHtmlConvertSettings settings)
        {
            this.document = document;
            this.settings = settings;
        }

        /// <summary>
        /// Content gives the body's markup only; All wraps it in an HTML document.
        /// </summary>
        public string Convert()
        {
            string content = global::RtfPipe.Rtf.ToHtml(document.Rtf, null);
            // Any scope but Content gives a full document here; Itenso's scope is a flags enum
            // whose parts, such as head, style and body, can be combined one by one.
            if (settings.ConvertScope == RtfHtmlConvertScope.Content)
            {
                return content;
            }
            return "<!DOCTYPE html>\r\n<html>\r\n<head><meta charset=\"utf-8\"></head>\r\n<body>\r\n" + content + "\r\n</body>\r\n</html>";
        }
    }
}
