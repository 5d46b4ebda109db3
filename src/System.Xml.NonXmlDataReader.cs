/*
 * Exposes line-based text through the XmlReader API. A subclass implements GetNextNode, pulls
 * lines via PeekInputLine, DequeueInputLine and EnqueueInputLine, and returns one IsolatedXmlNode
 * per call. Read makes each node current, stacks open non-empty elements, synthesizes end elements
 * once the subclass returns null, and feeds the last node's name back as the next state. Attribute
 * navigation uses an index into the current node plus an extra text node for ReadAttributeValue. A
 * subclass must call an Initialize overload before reading.
 */
namespace Microsoft.UniversalStore.HardwareWorkflow.InfReader
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.IO;
    using System.Xml;

    /// <summary>   Abstract reader that processes non-XML data as if it were XML. Useful if you need to read 
    ///             text that has some basic structure but are not formatted as XML.</summary>
    public abstract class NonXmlDataReader : XmlReader, IDisposable
    {
        private const string _attributeIndexOutOfRange = "The index of the attribute was out of range.";
        private const char _quoteChar = '"';
        protected const string StartState = "NonXmlDataReaderStartState";

        /// <summary>
        /// Non-null only after ReadAttributeValue. While it is set, it takes precedence over the
        /// current node and attribute for Name, Value, NodeType, IsEmptyElement and AttributeCount.
        /// </summary>
        private IsolatedXmlNode _attributeValueNode;
        /// <summary>
        /// Holds -1 while positioned on the node itself, and otherwise the index of the attribute
        /// being read.
        /// </summary>
        private int _currentAttributeIndex;
        private IsolatedXmlNode _currentNode;
        /// <summary>
        /// Holds the last returned node's name, or "/name" after an end element, and is handed to
        /// GetNextNode. It begins as StartState.
        /// </summary>
        private string _currentState;
        private StreamReader _inputData;
        /// <summary>
        /// Holds lines that were peeked or pushed back. They are served before any new line is read
        /// from the stream.
        /// </summary>
        private Queue _inputDataQueue;
        private int _lineNumber;
        private NameTable _nameTable;
        /// <summary>
        /// Holds non-empty elements not yet closed, with the innermost on top.
        /// </summary>
        private Stack _openElements;
        private ReadState _readState;
        private string _url;
        private string _value;

        protected NonXmlDataReader()
        {
        }

        public override int AttributeCount
        {
            get
            {
                // Nodes created by ReadAttributeValue have no attributes, so the count is zero
                // while reading an attribute value.
                if (_attributeValueNode == null)
                {
                    return _currentNode.Attributes.Count;
                }
                else
                {
                    return _attributeValueNode.Attributes.Count;
                }
            }
        }

        public override string BaseURI
        {
            get
            {
                return _url;
            }
        }
        
        public override bool CanResolveEntity
        {
            get
            {
                return false;
            }
        }

        public override int Depth
        {
            get
            {
                // Counts open elements, minus one when the current node is itself the innermost
                // open element, so an element and its end share a depth. An attribute and an
                // attribute value each add one level. For example, with an outer element open and
                // an inner one just read, depth is 1, an attribute of the inner element is 2, and
                // its value is 3.
                int depth = _openElements.Count;
                if (_openElements.Count > 0 && _openElements.Peek() == _currentNode)
                {
                    depth--;
                }

                if (_currentAttributeIndex > -1)
                {
                    depth++;
                }

                if (_attributeValueNode != null)
                {
                    depth++;
                }

                return depth;
            }
        }
        
        public override bool EOF
        {
            get
            {
                return (_readState == ReadState.EndOfFile);
            }
        }
        
        public override bool HasValue
        {
            get
            {
                // Element and end element nodes report no value. Only the listed node kinds do.
                switch (this.NodeType)
                {
                    case XmlNodeType.Attribute:
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                    case XmlNodeType.ProcessingInstruction:
                    case XmlNodeType.Comment:
                    case XmlNodeType.DocumentType:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                    case XmlNodeType.XmlDeclaration:
                        return true;

                    default:
                        return false;
                }
            }
        }

        public override bool IsDefault
        {
            get
            {
                return false;
            }
        }
        
        public override bool IsEmptyElement
        {
            get
            {
                if (_attributeValueNode == null)
                {
                    // Only element nodes can be empty. While reading an attribute value, the text
                    // node's flag applies, and ReadAttributeValue creates that node with the flag
                    // false.
                    return (_currentNode.NodeType == XmlNodeType.Element) ? _currentNode.IsEmpty : false;
                }
                else
                {
                    return _attributeValueNode.IsEmpty;
                }
            }
        }

        public override string LocalName
        {
            get
            {
                return this.Name;
            }
        }
        
        public override string Name
        {
            get
            {
                // The name resolves from the attribute value node first, then the attribute at the
                // index, then the node itself.
                if (_attributeValueNode == null)
                {
                    if (_currentAttributeIndex < 0)
                    {
                        return _currentNode.Name;
                    }
                    else
                    {
                        return _currentNode.Attributes.Keys[_currentAttributeIndex];
                    }
                }
                else
                {
                    return _attributeValueNode.Name;
                }
            }
        }

        public override string NamespaceURI
        {
            get
            {
                return _url;
            }
        }
        
        public override XmlNameTable NameTable
        {
            get
            {
                return _nameTable;
            }
        }
        
        public override XmlNodeType NodeType
        {
            get
            {
                if (_attributeValueNode == null)
                {
                    return (_currentAttributeIndex > -1) ? XmlNodeType.Attribute : _currentNode.NodeType;
                }
                else
                {
                    return _attributeValueNode.NodeType;
                }
            }
        }

        public override string Prefix
        {
            get
            {
                return string.Empty;
            }
        }

        public override char QuoteChar
        {
            get
            {
                return _quoteChar;
            }
        }

        public override ReadState ReadState
        {
            get
            {
                return _readState;
            }
        }
        
        public override string Value
        {
            get
            {
                if (_attributeValueNode == null)
                {
                    return (_currentAttributeIndex < 0) ? _currentNode.Value : _currentNode.Attributes[_currentAttributeIndex];
                }
                else
                {
                    return _attributeValueNode.Value;
                }
            }
        }

        public override string XmlLang
        {
            get
            {
                return string.Empty;
            }
        }

        public override XmlSpace XmlSpace
        {
            get
            {
                return XmlSpace.None;
            }
        }

        /// <summary>
        /// Counts lines taken through DequeueInputLine, minus those pushed back through
        /// EnqueueInputLine.
        /// </summary>
        protected virtual int LineNumber
        {
            get
            {
                return _lineNumber;
            }
        }

        public override string this[int i]
        {
            get
            {
                // Bounds are checked against the current node even while an attribute or attribute
                // value is active.
                if (0 > i || i >= _currentNode.Attributes.Count)
                {
                    throw new ArgumentOutOfRangeException("i", i, NonXmlDataReader._attributeIndexOutOfRange);
                }

                return _currentNode[i];
            }
        }

        public override string this[string name]
        {
            get
            {
                // An absent name yields null, as NameValueCollection returns for a missing key.
                return _currentNode[name];
            }
        }

        public override void Close()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            // The state check ensures that a second Close or Dispose does not close the stream
            // again.
            if (_readState != ReadState.Closed)
            {
                _inputData.Close();
                _readState = ReadState.Closed;
            }
        }

        public override string GetAttribute(int i)
        {
            return this[i];
        }

        public override string GetAttribute(string name)
        {
            return this[name];
        }

        public override string GetAttribute(string name, string namespaceURI)
        {
            throw new NotSupportedException();
        }

        public override string LookupNamespace(string prefix)
        {
            throw new NotSupportedException();
        }
                
        public override void MoveToAttribute(int i)
        {
            if (0 > i || i >= _currentNode.Attributes.Count)
            {
                throw new ArgumentOutOfRangeException("i", i, NonXmlDataReader._attributeIndexOutOfRange);
            }

            // Dropping the attribute value node makes Name and Value report the chosen attribute.
            _attributeValueNode = null;
            _currentAttributeIndex = i;
        }

        public override bool MoveToAttribute(string name)
        {
            bool isFound = false;
            // Searches by linear, case-sensitive key comparison. When nothing matches, the
            // position is left unchanged and the method returns false.
            for (int i = 0; i < _currentNode.Attributes.Count; i++)
            {
                if (_currentNode.Attributes.Keys[i] == name)
                {
                    isFound = true;
                    _attributeValueNode = null;
                    _currentAttributeIndex = i;

                    break;
                }
            }

            return isFound;
        }

        public override bool MoveToAttribute(string name, string ns)
        {
            throw new NotSupportedException();
        }

        public override bool MoveToElement()
        {
            // Reports success even when already on the node itself.
            _attributeValueNode = null;
            _currentAttributeIndex = -1;
            return true;
        }

        public override bool MoveToFirstAttribute()
        {
            if (_currentNode.Attributes.Count > 0)
            {
                _attributeValueNode = null;
                _currentAttributeIndex = 0;
                return true;
            }

            return false;
        }

        public override bool MoveToNextAttribute()
        {
            // From the node itself (index -1) this moves to attribute 0 if any exist. At the last
            // attribute it returns false and leaves the position unchanged.
            if (_currentAttributeIndex < _currentNode.Attributes.Count - 1)
            {
                _attributeValueNode = null;
                _currentAttributeIndex++;
                return true;
            }

            return false;
        }

        public override bool Read()
        {
            IsolatedXmlNode isolatedXmlNode = null;
            // Finished, closed or failed readers return false without calling the subclass. The
            // first call moves the state from Initial to Interactive.
            switch (_readState)
            {
                case ReadState.EndOfFile:
                case ReadState.Closed:
                case ReadState.Error:
                    return false;

                case ReadState.Initial:
                    _readState = ReadState.Interactive;
                    break;

                case ReadState.Interactive:
                    break;

                default:
                    throw new InvalidOperationException("Read called with an unhandled ReadState: " + _readState);
            }

            try
            {
                isolatedXmlNode = this.GetNextNode(_currentState);
            }
            catch (Exception exception)
            {
                // Any subclass exception puts the reader into Error before it propagates, so every
                // later Read returns false.
                _readState = ReadState.Error;
                throw exception;
            }            

            // Null from the subclass means the data is exhausted. Each further call then closes
            // one open element, and EndOfFile is reached only once the stack is empty. For
            // example, with two open elements, Read returns two end elements before returning
            // false.
            if (isolatedXmlNode == null)
            {
                if (_openElements.Count > 0)
                {
                    isolatedXmlNode = (IsolatedXmlNode)_openElements.Pop();
                    // The stacked element node itself is reused as the end element, so it keeps
                    // its name and attributes.
                    isolatedXmlNode.NodeType = XmlNodeType.EndElement;
                }
                else
                {
                    _readState = ReadState.EndOfFile;
                }
            }
            else if (isolatedXmlNode.NodeType == XmlNodeType.Element)
            {
                // Empty elements are never stacked, because no end element follows them.
                if (!isolatedXmlNode.IsEmpty)
                {
                    _openElements.Push(isolatedXmlNode);
                }
            }
            else if (isolatedXmlNode.NodeType == XmlNodeType.EndElement)
            {
                // An end tag from the subclass closes the innermost open element.
                _openElements.Pop();
            }

            if (isolatedXmlNode != null)
            {
                // Every new node resets attribute navigation to the node itself.
                _attributeValueNode = null;
                _currentAttributeIndex = -1;
                _currentNode = isolatedXmlNode;
                if (isolatedXmlNode.NodeType == XmlNodeType.EndElement)
                {
                    // This lets the subclass tell whether it just opened or closed an element, as
                    // in "Strings" versus "/Strings".
                    _currentState = "/" + isolatedXmlNode.Name;
                }
                else
                {
                    _currentState = isolatedXmlNode.Name;
                }
            }

            // At end of file the last returned node stays current.
            return (isolatedXmlNode != null);
        }

        public override bool ReadAttributeValue()
        {
            // Works only while on an attribute and only once per attribute. Moving to an attribute
            // clears the value node, so the value can be read again.
            if (_currentAttributeIndex < 0 || _attributeValueNode != null)
            {
                return false;
            }

            // An 'IsolatedXmlNode' is being utilized for the attribute value because it's not necesary to implement 
            // different functionality for Read, NodeType and Name per the source code for the .Net Framework.
            _attributeValueNode = new IsolatedXmlNode(string.Empty, XmlNodeType.Text);
            _attributeValueNode.Value = _currentNode[_currentAttributeIndex];
            return true;
        }

        public override void ResolveEntity()
        {
            throw new NotSupportedException();
        }

        /// <summary>   Returns the next node for the given state, or null when there is no more data.</summary>
        protected abstract IsolatedXmlNode GetNextNode(string currentState);

        protected void Initialize(Stream input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input", "The stream cannot be null.");
            }

            // Passing the stream with an empty url makes the private overload read from that
            // stream.
            this.Initialize(input, string.Empty);
        }

        protected void Initialize(string url)
        {
            if (url == null)
            {
                throw new ArgumentNullException("url", "The URL cannot be null.");
            }

            if (url.Length == 0)
            {
                throw new ArgumentException("The URL cannot be an empty string.", "url");
            }

            // A null stream makes the private overload open url as a file path through
            // StreamReader.
            this.Initialize(null, url);
        }

        private void Initialize(Stream input, string url)
        {
            _attributeValueNode = null;
            _currentAttributeIndex = -1;
            // Before the first Read, the current node is an unnamed node of type None with no
            // attributes.
            _currentNode = new IsolatedXmlNode();
            _currentState = NonXmlDataReader.StartState;
            _inputData = (input == null) ? new StreamReader(url) : new StreamReader(input);
            _inputDataQueue = new Queue();
            _lineNumber = 0;
            _nameTable = new NameTable();
            _openElements = new Stack();
            _readState = ReadState.Initial;
            _url = string.Empty;
            _value = string.Empty;
        }

        protected virtual string PeekInputLine()
        {
            // Returns the queue head without consuming it. Otherwise it reads one line from the
            // stream and queues it, so the next DequeueInputLine returns that same line. At end of
            // stream it returns null and queues nothing.
            if (_inputDataQueue.Count > 0)
            {
                return (string)_inputDataQueue.Peek();
            }

            string inputLine = _inputData.ReadLine();
            if (inputLine != null)
            {
                _inputDataQueue.Enqueue(inputLine);
            }

            return inputLine;
        }

        protected virtual string DequeueInputLine()
        {
            // Increments the counter on every call, then serves a queued line if one exists, or
            // else reads a fresh line from the stream.
            _lineNumber++;
            if (_inputDataQueue.Count > 0)
            {
                return (string)_inputDataQueue.Dequeue();
            }

            return _inputData.ReadLine();
        }

        protected virtual void EnqueueInputLine(string inputLine)
        {
            // The line goes to the back of the queue, so it comes back after any lines already
            // peeked or pushed back.
            _lineNumber--;
            _inputDataQueue.Enqueue(inputLine);
        }

        /// <summary>   A simple XML node class to be used in situations where the data passed in is not verifed to be XML.</summary>
        protected class IsolatedXmlNode
        {
            private NameValueCollection _attributes;
            private bool _isEmpty;
            private string _name;
            private XmlNodeType _nodeType;
            private string _value;

            /// <summary>
            /// Defaults to an empty name and node type None.
            /// </summary>
            public IsolatedXmlNode()
                : this(string.Empty, XmlNodeType.None)
            {
            }

            public IsolatedXmlNode(XmlNodeType nodeType)
                : this(string.Empty, nodeType)
            {
            }

            /// <summary>
            /// A name alone makes a non-empty element node.
            /// </summary>
            public IsolatedXmlNode(string name)
                : this(name, XmlNodeType.Element)
            {
            }

            public IsolatedXmlNode(string name, XmlNodeType nodeType)
                : this(name, nodeType, false)
            {
            }

            public IsolatedXmlNode(string name, XmlNodeType nodeType, bool isEmpty)
            {
                // The name must not be null. The attribute collection starts empty and the value
                // starts as an empty string.
                if (name == null)
                {
                    throw new ArgumentNullException("name", "The name cannot be null.");
                }

                _attributes = new NameValueCollection();
                _isEmpty = isEmpty;
                _name = name;
                _nodeType = nodeType;
                _value = string.Empty;
            }

            public bool IsEmpty
            {
                get
                {
                    return _isEmpty;
                }
            }

            public NameValueCollection Attributes
            {
                get
                {
                    return _attributes;
                }
            }

            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException("Name", "The Name cannot be null.");
                    }

                    _name = value;
                }
            }

            public XmlNodeType NodeType
            {
                get
                {
                    return _nodeType;
                }
                set
                {
                    _nodeType = value;
                }
            }

            public string Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    _value = value;
                }
            }

            public string this[int index]
            {
                get
                {
                    if (0 > index || index >= _attributes.Count)
                    {
                        throw new ArgumentOutOfRangeException("index", index, NonXmlDataReader._attributeIndexOutOfRange);
                    }

                    // Attributes are indexed in insertion order, matching the reader's attribute
                    // index. A key added more than once yields its values joined by commas.
                    return _attributes[index];
                }
            }

            public string this[string name]
            {
                get
                {
                    // An absent name yields null.
                    return _attributes[name];
                }
            }
        }
    }
}
