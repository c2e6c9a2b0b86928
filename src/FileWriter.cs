/*
 * Builds generated source text in memory. Every call writes through an IndentedTextWriter into one
 * StringBuilder, and ToString returns what has been written so far. Each Begin call writes its
 * header line and an opening brace and then raises the indent. The matching End call lowers it and
 * writes the closing brace, so callers must pair these calls in nesting order.
 */
using System.CodeDom.Compiler;
using System.IO;
using System.Text;

namespace Sellerix.ByteParser.Generator
{
    public class FileWriter
    {
        private StringBuilder _innerStringBuilder;
        private IndentedTextWriter _writer;

        public FileWriter()
        {
            _innerStringBuilder = new StringBuilder();
            // IndentedTextWriter adds its indent string only at the start of each new line.
            _writer = new IndentedTextWriter(new StringWriter(_innerStringBuilder));
        }

        public void BeginNamespace(string namespaceName)
        {
            _writer.WriteLine($"namespace {namespaceName}");
            BeginScope();
        }

        public void EndNamespace()
        {
            EndScope();
        }

        public void BeginScope()
        {
            _writer.WriteLine("{");
            _writer.Indent++;
        }

        public void EndScope()
        {
            // Lowering the indent before writing makes the closing brace line up with the header
            // that opened the scope.
            _writer.Indent--;
            _writer.WriteLine("}");
        }

        public void BeginMethod(string nameAndSignature)
        {
            _writer.WriteLine(nameAndSignature);
            BeginScope();
        }

        public void EndMethod()
        {
            EndScope();
        }

        public void BeginType(string typeSignature)
        {
            _writer.WriteLine(typeSignature);
            BeginScope();
        }

        public void EndType()
        {
            EndScope();
        }

        public void AddUsing(string namespaceName)
        {
            _writer.WriteLine($"using {namespaceName};");
        }

        public void EmptyLine()
        {
            // WriteLineNoTabs keeps blank lines free of indentation whitespace.
            _writer.WriteLineNoTabs("");
        }

        public void WriteLine(string line)
        {
            _writer.WriteLine(line);
        }

        public void Write(string line)
        {
            // No line end is written; indentation is applied only when this text starts a new
            // line.
            _writer.Write(line);
        }

        public override string ToString()
        {
            return _innerStringBuilder.ToString();
        }
    }
}
