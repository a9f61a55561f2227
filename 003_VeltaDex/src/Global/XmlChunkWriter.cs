/*
 * Wraps an XmlWriter so that XmlSerializer output can be written element by element into a shared
 * stream as XML fragments. It drops document start, document end and DOCTYPE calls, and counts
 * open elements. It can also drop the xmlns:xsi and xmlns:xsd declarations on the outermost
 * element. Dropping works in three steps: WriteStartAttribute switches to a skip state, the
 * value-writing calls then return without writing, and WriteEndAttribute switches back. Close only
 * flushes and marks the wrapper finished, so the underlying writer and its stream stay open for
 * their owner.
 */
namespace VeltaDex.Global
{
    using System;
    using System.Xml;

    /// <summary>
    /// This class extends the <see cref="XmlWriter"/> class to make it possible to
    /// process not only XML document, but also any part (chunk) of XML document, for example
    /// writing XML stream element-by-element.
    /// </summary>
    public class XmlChunkWriter : XmlWriter
    {
        enum State
        {
            Idle,
            InProcess,
            SkipAttribute,
            Completed
        }

        /// <summary>
        /// Prefix and local names compared in IsXsiAttribute.
        /// </summary>
        private const string XmlnsPrefix = "xmlns";
        private const string XmlnsXsiName = "xsi";
        private const string XmlnsXsdName = "xsd";
        private XmlWriter baseWriter;
        private bool skipXsiNsAttributes;
        /// <summary>
        /// Count of elements opened through this writer and not yet closed. A value of 1 means the
        /// current element is the outermost one.
        /// </summary>
        private int depth;
        private State state;

        public XmlWriter BaseWriter
        {
            get
            {
                // After Close, every member that goes through this property throws. WriteState
                // reads the field directly, so it still reports Closed.
                if (this.state == State.Completed)
                {
                    throw new InvalidOperationException ("Writer is closed.");
                }
                return this.baseWriter;
            }
        }

        /// <summary>
        /// By default the xsi and xsd namespace declarations are dropped.
        /// </summary>
        public XmlChunkWriter(XmlWriter writer)
            : this(writer, true)
        {}

        public XmlChunkWriter(XmlWriter writer, bool skipXsiNsAttributes)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            this.baseWriter = writer;
            this.skipXsiNsAttributes = skipXsiNsAttributes;
            this.depth = 0;
            this.state = State.Idle;
        }

        /// <summary>
        /// Only flushes the base writer, so the stream under it stays open. In XmlFileSaver that
        /// FileStream is closed separately.
        /// </summary>
        public override void Close()
        {
            this.BaseWriter.Flush();
            this.state = State.Completed;
        }

        public override void Flush()
        {
            this.BaseWriter.Flush();
        }

        public override string LookupPrefix(string ns)
        {
            return this.BaseWriter.LookupPrefix(ns);
        }

        public override void WriteBase64(byte[] buffer, int index, int count)
        {
            this.BaseWriter.WriteBase64(buffer, index, count);
        }

        public override void WriteCData(string text)
        {
            this.BaseWriter.WriteCData(text);
        }

        public override void WriteCharEntity(char ch)
        {
            // In the skip state the text is the value of a dropped attribute, so it is discarded.
            // The same check guards WriteChars, WriteEntityRef, WriteString and
            // WriteSurrogateCharEntity.
            if (this.state == State.SkipAttribute)
            {
                return;
            }
            this.BaseWriter.WriteCharEntity(ch);
        }

        public override void WriteChars(char[] buffer, int index, int count)
        {
            if (this.state == State.SkipAttribute)
            {
                return;
            }
            this.BaseWriter.WriteChars(buffer, index, count);
        }

        public override void WriteComment(string text)
        {
            this.BaseWriter.WriteComment(text);
        }

        /// <summary>
        /// Dropped, because a DOCTYPE is not valid inside a fragment written between other
        /// elements.
        /// </summary>
        public override void WriteDocType(string name, string pubid, string sysid, string subset)
        {
            // do nothing
        }

        /// <summary>
        /// When the attribute is being skipped, its start was never forwarded, so its end is not
        /// forwarded either. The writer only returns to InProcess.
        /// </summary>
        public override void WriteEndAttribute()
        {
            if (this.state != State.SkipAttribute)
            {
                this.BaseWriter.WriteEndAttribute();
                return;
            }
            this.state = State.InProcess;
        }

        public override void WriteEndDocument()
        {
            // do nothing
        }

        /// <summary>
        /// Keeps depth in step with the element nesting, so the depth == 1 test in
        /// WriteStartAttribute still finds the outermost element of the next object.
        /// </summary>
        public override void WriteEndElement()
        {
            this.BaseWriter.WriteEndElement();
            this.depth--;
        }

        public override void WriteEntityRef(string name)
        {
            if (this.state == State.SkipAttribute)
            {
                return;
            }
            this.BaseWriter.WriteEntityRef(name);
        }

        public override void WriteFullEndElement()
        {
            this.BaseWriter.WriteFullEndElement();
            this.depth--;
        }

        public override void WriteProcessingInstruction(string name, string text)
        {
            this.BaseWriter.WriteProcessingInstruction(name, text);
        }

        public override void WriteRaw(string data)
        {
            this.BaseWriter.WriteRaw(data);
        }

        public override void WriteRaw(char[] buffer, int index, int count)
        {
            this.BaseWriter.WriteRaw(buffer, index, count);
        }
        
        /// <summary>
        /// Matches only xmlns:xsi and xmlns:xsd declarations. The namespace argument is not
        /// checked. It is virtual, so a subclass can widen the match.
        /// </summary>
        protected virtual bool IsXsiAttribute(string prefix, string localName, string ns)
        {
            if (prefix == XmlnsPrefix)
            {
                return (localName == XmlnsXsiName || localName == XmlnsXsdName);
            }
            return false;
        }

        public override void WriteStartAttribute(string prefix, string localName, string ns)
        {
            // Only attributes on the outermost element are dropped, which is where XmlSerializer
            // places these declarations. The same names on nested elements are written normally.
            if (this.depth == 1 && this.skipXsiNsAttributes && this.IsXsiAttribute(prefix, localName, ns))
            {
                this.state = State.SkipAttribute;
                return;
            }
            this.BaseWriter.WriteStartAttribute(prefix, localName, ns);
        }

        /// <summary>
        /// Document start and end are dropped, so several serialized objects can share one fragment
        /// stream.
        /// </summary>
        public override void WriteStartDocument(bool standalone)
        {
            // do nothing
        }

        public override void WriteStartDocument()
        {
            // do nothing
        }

        public override void WriteStartElement(string prefix, string localName, string ns)
        {
            this.BaseWriter.WriteStartElement(prefix, localName, ns);
            // Leaves Idle on the first element. Closing an element does not reset this state.
            this.state = State.InProcess;
            this.depth++;
        }

        /// <summary>
        /// The wrapper's own states take priority over the base writer's state, so SkipAttribute
        /// reports Attribute even though nothing was forwarded.
        /// </summary>
        public override WriteState WriteState
        {
            get 
            {
                switch (this.state)
                {
                    case State.Idle:
                        return WriteState.Start;
                    case State.SkipAttribute:
                        return WriteState.Attribute;
                    case State.Completed:
                        return WriteState.Closed;
                }
                return this.baseWriter.WriteState;
            }
        }

        public override void WriteString(string text)
        {
            if (this.state == State.SkipAttribute)
            {
                return;
            }
            this.BaseWriter.WriteString(text);
        }

        public override void WriteSurrogateCharEntity(char lowChar, char highChar)
        {
            if (this.state == State.SkipAttribute)
            {
                return;
            }
            this.BaseWriter.WriteSurrogateCharEntity(lowChar, highChar);
        }

        public override void WriteWhitespace(string ws)
        {
            this.BaseWriter.WriteWhitespace(ws);
        }
    }
}
