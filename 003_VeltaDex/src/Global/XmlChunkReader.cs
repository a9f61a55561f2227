/*
 * Wraps an XmlReader that sits on an element and presents only that element and its descendants,
 * as if they were a whole document. Depth is reported relative to the starting element. Read
 * reports false once the element's end is reached and moves the base reader one node past it, so
 * the caller can keep reading the outer stream from there. A private state moves from Idle on
 * construction, to InProcess or OnAttribute while reading, to Completed. Most other members pass
 * straight through to the base reader.
 */
namespace VeltaDex.Global
{
    using System;
    using System.Xml;

    /// <summary>
    /// This class extends the <see cref="XmlReader"/> class to make it possible to
    /// process not only XML document, but also any part (chunk) of XML document, for example
    /// reading XML stream element-by-element.
    /// </summary>
    public class XmlChunkReader : XmlReader
    {
        /// <summary>
        /// Idle means Read has not yet been called, and the reader still reports the starting
        /// element. Completed means the chunk's end has been consumed.
        /// </summary>
        enum State
        {
            Idle,
            InProcess,
            OnAttribute,
            Completed
        }

        private XmlReader baseReader;
        /// <summary>
        /// Base-reader depth of the starting element. It is subtracted in Depth and compared in
        /// Read to find the chunk's end.
        /// </summary>
        private int depth;
        private State state;
        /// <summary>
        /// Recorded on the first Read, because an element such as &lt;a/&gt; produces no separate
        /// end-element node to stop on.
        /// </summary>
        private bool isRootElementEmpty;

        public XmlReader BaseReader
        {
            get { return this.baseReader; }
        }

        /// <summary>
        /// The base reader is not moved here. The first Read only leaves Idle and returns true, so
        /// the caller sees the starting element itself as the first node.
        /// </summary>
        public XmlChunkReader(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            if (reader.NodeType != XmlNodeType.Element)
            {
                throw new ArgumentException("Invalid reader state. Reader must point to element node.", "reader");
            }

            this.baseReader = reader;
            this.depth = this.BaseReader.Depth;
            this.state = State.Idle;
        }

        public override int AttributeCount
        {
            get { return this.BaseReader.AttributeCount; }
        }

        public override string BaseURI
        {
            get { return this.BaseReader.BaseURI; }
        }

        /// <summary>
        /// A Read is forced when still Idle, so the root's emptiness is recorded before skipping.
        /// Skip is then repeated until Read has marked the chunk Completed, which leaves the base
        /// reader past the chunk's end.
        /// </summary>
        public override void Close()
        {
            if (this.state == State.Idle)
            {
                this.Read();
            }
            while (this.state != State.Completed)
            {
                this.Skip();
            }
        }

        /// <summary>
        /// Example: a starting element at base depth 3 reports 0, and its children report 1.
        /// </summary>
        public override int Depth
        {
            get { return this.BaseReader.Depth - this.depth; }
        }

        public override bool EOF
        {
            get { return this.state == State.Completed; }
        }

        public override string GetAttribute(int i)
        {
            return this.BaseReader.GetAttribute(i);
        }

        public override string GetAttribute(string name, string namespaceURI)
        {
            return this.BaseReader.GetAttribute(name, namespaceURI);
        }

        public override string GetAttribute(string name)
        {
            return this.BaseReader.GetAttribute(name);
        }

        public override bool HasValue
        {
            get { return this.BaseReader.HasValue; }
        }

        public override bool IsEmptyElement
        {
            get { return this.BaseReader.IsEmptyElement; }
        }

        public override string LocalName
        {
            get { return this.BaseReader.LocalName; }
        }

        public override string LookupNamespace(string prefix)
        {
            return this.BaseReader.LookupNamespace(prefix);
        }

        /// <summary>
        /// Records newState only when the base move succeeded and passes the result through, so a
        /// failed attribute move leaves the state unchanged.
        /// </summary>
        private bool ChangeStateIfTrue(bool check, State newState)
        {
            if (check)
            {
                this.state = newState;

            }
            return check;
        }

        public override bool MoveToAttribute(string name, string ns)
        {
            return this.ChangeStateIfTrue(this.BaseReader.MoveToAttribute(name, ns), State.OnAttribute);
        }

        public override bool MoveToAttribute(string name)
        {
            return this.ChangeStateIfTrue(this.BaseReader.MoveToAttribute(name), State.OnAttribute);
        }

        public override bool MoveToElement()
        {
            return this.ChangeStateIfTrue(this.BaseReader.MoveToElement(), State.InProcess);
        }

        public override bool MoveToFirstAttribute()
        {
            return this.ChangeStateIfTrue(this.BaseReader.MoveToFirstAttribute(), State.OnAttribute);
        }

        public override bool MoveToNextAttribute()
        {
            return this.BaseReader.MoveToNextAttribute();
        }

        public override XmlNameTable NameTable
        {
            get { return this.BaseReader.NameTable; }
        }

        public override string NamespaceURI
        {
            get { return this.BaseReader.NamespaceURI; }
        }

        public override XmlNodeType NodeType
        {
            get { return this.BaseReader.NodeType; }
        }

        public override string Prefix
        {
            get { return this.BaseReader.Prefix; }
        }

        /// <summary>
        /// For &lt;a&gt;&lt;b/&gt;&lt;/a&gt;, the first Read stays on &lt;a&gt; and returns true.
        /// The next Read moves to &lt;b/&gt;, and the one after moves to &lt;/a&gt;. The fourth
        /// Read finds an end element at the start depth, so it moves the base reader past it and
        /// returns false.
        /// </summary>
        public override bool Read()
        {
            switch (this.state)
            {
                case State.Idle:
                    this.state = State.InProcess;
                    this.isRootElementEmpty = this.BaseReader.IsEmptyElement;
                    return true;
                case State.InProcess:
                    // checks that we haven't read past the end element.
                    if (this.BaseReader.Depth == this.depth)
                    {
                        if (this.isRootElementEmpty || this.BaseReader.NodeType == XmlNodeType.EndElement)
                        {
                            this.state = State.Completed;
                            // Moves the base reader off this chunk's last node so outer code
                            // continues with the next sibling. The result is ignored, because this
                            // reader reports false either way.
                            this.BaseReader.Read();
                            return false;
                        }
                    }

                    // calls the corresponding baseReader method.
                    bool isNotEof = this.BaseReader.Read();
                    // The input ran out before the end tag was found, so the chunk is also treated
                    // as finished.
                    if (!isNotEof)
                    {
                        // baseReader.Read() returns false if it is at the end of the
                        // input stream, so setting the state.
                        this.state = State.Completed;
                    }
                    return isNotEof;
                case State.OnAttribute:
                    // Reading from an attribute goes on from the owning element, so the end check
                    // is done from there.
                    this.BaseReader.MoveToElement();
                    this.state = State.InProcess;
                    // Falls into the InProcess branch, so the end-of-chunk test runs on the
                    // element just returned to.
                    goto case State.InProcess;
                default:
                    return false;
            }
        }

        public override bool ReadAttributeValue()
        {
            return this.BaseReader.ReadAttributeValue();
        }

        /// <summary>
        /// Reports Initial before the first Read and EndOfFile after completion, whatever the base
        /// reader's own state is, since it may still have more input.
        /// </summary>
        public override ReadState ReadState
        {
            get 
            {
                switch (this.state)
                {
                    case State.Idle: return ReadState.Initial;
                    case State.Completed: return ReadState.EndOfFile;
                    default: return BaseReader.ReadState;
                }
            }
        }

        public override void ResolveEntity()
        {
            this.BaseReader.ResolveEntity();
        }

        public override string Value
        {
            get { return this.BaseReader.Value; }
        }
    }
}
