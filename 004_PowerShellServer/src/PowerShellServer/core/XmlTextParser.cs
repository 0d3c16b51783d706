namespace PowerShellServer.core {
    using System;
    using System.IO;
    using System.Text;

    internal class XmlTextParser : ServerSession {
        public const int ReadBufferSize = 10000;

        public const int ErrorUnbalancedTag = 201;

        public const int ErrorInvalidIndex = 202;

        public const int ErrorUnknownAttributePrefix = 203;

        public const int ErrorInvalidMarkup = 204;

        public const int ErrorInvalidEndState = 205;

        public const int ErrorUnbalancedElements = 206;

        public const int ErrorInvalidXPath = 207;

        public const int ErrorGeneric = 208;

        public const int ErrorUnsupported = 209;

        public const int ErrorDomUnavailable = 210;

        public const int ErrorRangeBase = 10201;

        private const int FlushAsText = 0;

        private const int FlushAsWhitespace = 1;

        private const int FlushTrimmed = 2;

        private const int FlushLine = 3;

        private const int StateText = 0;

        private const int StateElementName = 1;

        private const int StateOpenAngle = 2;

        private const int StateInTag = 3;

        private const int StateAttributeName = 4;

        private const int StateAfterAttributeName = 5;

        private const int StateBeforeValue = 6;

        private const int StateUnquotedValue = 7;

        private const int StateAfterTag = 8;

        private const int StateSingleQuotedValue = 11;

        private const int StateDoubleQuotedValue = 12;

        private const int StateEndTagName = 13;

        private const int StateTextEntity = 14;

        private const int StateUnquotedValueEntity = 15;

        private const int StateSingleQuotedValueEntity = 16;

        private const int StateDoubleQuotedValueEntity = 17;

        private const int StateEndTagTrailer = 18;

        private const int StateCommentStart = 19;

        private const int StateComment = 20;

        private const int StateProcessingInstruction = 21;

        private const int StateBang = 22;

        private const int StateDocType = 23;

        private const int StateCData = 24;

        private const int StateSection = 25;

        private const int StateDocTypeApos = 26;

        private const int StateDocTypeQuote = 27;

        private const int StateDocTypeSubset = 28;

        private const int StateAfterEndTagName = 29;

        private const int StateCommentDash = 30;

        private const int StateCommentEnd = 31;

        private static bool EmptyElement = true;

        private static bool NonEmptyElement = false;

        private static RegexPattern AttributePattern = new RegexPattern("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");

        private NamespaceDeclaration emptyNamespace = new NamespaceDeclaration("", "");

        private int state = 0;

        private char lastChar = '\0';

        private char previousChar = '\0';

        private TextBuilder text = null;

        private TextBuilder entityName = null;

        private TextBuilder token = null;

        private TextBuilder entityValue = null;

        protected internal TextBuilder CharBuffer = null;

        private string elementName = null;

        private string attributeName = null;

        private bool trackElements = false;

        private bool buildDom = false;

        private bool htmlComments = false;

        protected internal ObjectList OpenElements = null;

        protected internal ObjectList NamespaceScopes = null;

        protected internal ObjectList Namespaces = null;

        protected internal System.Collections.Hashtable PrefixMap = new System.Collections.Hashtable();

        private bool collectNamespaces = true;

        private string currentXPath = "";

        private bool resolveXPathOnSet = true;

        protected internal ObjectList Attributes = null;

        protected internal XmlNode DocumentRoot = null;

        protected internal XmlNode CurrentNode = null;

        private NamespaceDeclaration defaultNamespace = null;

        private string nameCharacters = "";

        private string whitespaceCharacters = "";

        private int flags = 3;

        private bool preserveNewlines = true;

        private bool inScript = false;

        private int charCount = 0;

        private int tagStart = 0;

        private ParseHandler handler = null;

        public XmlTextParser(object handler, object owner) : base(owner) {
            if (handler is ParseHandler) {
                this.handler = (ParseHandler)handler;
            }

            this.CharBuffer = new TextBuilder();
            this.Initialize();
        }

        public void SetHandler(object handler) {
            if (handler is ParseHandler) {
                this.handler = (ParseHandler)handler;
            }
        }

        protected internal override string GetConfigProperty(AuthOptions entry) {
            bool other = !entry.Matches("IgnoreBadAttributePrefixes");
            if (!other) {
                other = !entry.IsQuery();
                if (!other) {
                    return string.Concat(ConnectionBase.EmptyText, this.IgnoreBadAttributePrefixes());
                }

                this.SetIgnoreBadAttributePrefixes(entry.GetBoolValue());
            }
            else {
                other = !entry.Matches("IgnoreBadElementPrefixes");
                if (!other) {
                    other = !entry.IsQuery();
                    if (!other) {
                        return string.Concat(ConnectionBase.EmptyText, this.IgnoreBadElementPrefixes());
                    }

                    this.SetIgnoreBadElementPrefixes(entry.GetBoolValue());
                }
                else {
                    other = !entry.Matches("CacheContent");
                    if (!other) {
                        other = !entry.IsQuery();
                        if (!other) {
                            return string.Concat(ConnectionBase.EmptyText, this.IsCapturingChars());
                        }

                        this.SetCharCapture(entry.GetBoolValue());
                    }
                    else {
                        other = !entry.Matches("HTMLComments");
                        if (!other) {
                            other = !entry.IsQuery();
                            if (!other) {
                                return string.Concat(ConnectionBase.EmptyText, this.htmlComments);
                            }

                            this.htmlComments = entry.GetBoolValue();
                        }
                        else {
                            other = !entry.Matches("ResolveXPathOnSet");
                            if (!other) {
                                other = !entry.IsQuery();
                                if (!other) {
                                    return string.Concat(ConnectionBase.EmptyText, this.resolveXPathOnSet);
                                }

                                this.resolveXPathOnSet = entry.GetBoolValue();
                            }
                            else {
                                other = !entry.Matches("CustomNamespace");
                                if (!other) {
                                    other = !entry.IsQuery();
                                    if (!other) {
                                        return ConnectionBase.EmptyText;
                                    }

                                    this.AddNamespaceDeclaration(entry.GetValue());
                                }
                                else {
                                    return base.GetConfigProperty(entry);
                                }
                            }
                        }
                    }
                }
            }

            return ConnectionBase.EmptyText;
        }

        public void AddNamespaceDeclaration(string declaration) {
            int separator = declaration.IndexOf(":");
            if (separator > -1) {
                string prefix = TextCodec.Substring(declaration, 0, separator);
                string uri = TextCodec.Substring(declaration, separator + 1);
                NamespaceDeclaration namespaceDeclaration = new NamespaceDeclaration(uri, prefix);
                if (this.collectNamespaces) {
                    this.Namespaces.Add(namespaceDeclaration);
                }

                if (PlatformUtil.GetCount(this.PrefixMap) > 0) {
                    System.Collections.IEnumerator keys = PlatformUtil.GetDictionaryEnumerator(this.PrefixMap);
                    while (keys.MoveNext()) {
                        string key = (string)keys.Current;
                        QualifiedName name = (QualifiedName)PlatformUtil.GetDictionaryValue(this.PrefixMap, key);
                        if (name.Prefix.Equals(prefix) && name.NamespaceUri.Equals("")) {
                            name.NamespaceUri = uri;
                        }
                    }
                }
                else {
                    if (this.NamespaceScopes.CountItems() == 0) {
                        this.NamespaceScopes.Add(null);
                    }

                    int last = this.NamespaceScopes.CountItems() - 1;
                    ObjectList scope = (ObjectList)this.NamespaceScopes.ItemAt(last);
                    if (scope == null) {
                        scope = new ObjectList();
                        this.NamespaceScopes.SetAt(scope, last);
                    }

                    scope.Add(namespaceDeclaration);
                }
            }
        }

        public bool IsResolveXPathOnSet() {
            return this.resolveXPathOnSet;
        }

        public void SetResolveXPathOnSet(bool value) {
            this.resolveXPathOnSet = value;
        }

        public void SetCurrentNamespaceUri(string uri) {
            this.defaultNamespace.SetValue(uri);
        }

        public void SetIgnoreBadAttributePrefixes(bool value) {
            this.flags = value ? this.flags | 1 : this.flags & ~1;
        }

        public bool IgnoreBadAttributePrefixes() {
            return (this.flags & 1) != 0;
        }

        public void SetIgnoreBadElementPrefixes(bool value) {
            this.flags = value ? this.flags | 2 : this.flags & ~2;
        }

        public bool IgnoreBadElementPrefixes() {
            return (this.flags & 2) != 0;
        }

        public void SetCollectNamespaces(bool value) {
            this.collectNamespaces = value;
        }

        private void Initialize() {
            this.text = new TextBuilder();
            this.entityName = new TextBuilder(16);
            this.token = new TextBuilder(16);
            this.entityValue = new TextBuilder(16);
            this.OpenElements = new ObjectList();
            this.NamespaceScopes = new ObjectList();
            this.Attributes = new ObjectList();
            this.Namespaces = new ObjectList();
            this.Reset();
        }

        private void Reset() {
            this.state = 0;
            this.lastChar = ' ';
            this.previousChar = ' ';
            this.inScript = false;
            this.text.Truncate(0);
            this.entityName.Truncate(0);
            this.token.Truncate(0);
            this.entityValue.Truncate(0);
            this.elementName = "";
            this.attributeName = "";
            this.charCount = 0;
            this.tagStart = 0;
            this.OpenElements.Clear();
            this.NamespaceScopes.Clear();
            this.DocumentRoot = null;
            this.CurrentNode = null;
            this.Attributes.Clear();
            this.Namespaces.Clear();
            this.defaultNamespace = this.emptyNamespace;
            if (this.CharBuffer != null) {
                this.CharBuffer.Truncate(0);
            }

            this.SetCharset("utf-8");
        }

        internal int GetAttributeCount() {
            return this.Attributes.CountItems();
        }

        internal string GetAttributeName(int index) {
            Attribute attribute = (Attribute)this.Attributes.GetAt(index);
            return attribute.GetDotNetLabel();
        }

        internal string GetAttributeValue(int index) {
            Attribute attribute = (Attribute)this.Attributes.GetAt(index);
            return attribute.GetOsMajorVersion();
        }

        internal string FindAttributeValue(string name) {
            int index = 0;
            while (index < this.Attributes.CountItems()) {
                Attribute attribute = (Attribute)this.Attributes.GetAt(index);
                if (attribute.GetDotNetLabel().Equals(name)) {
                    return attribute.GetOsMajorVersion();
                }

                index++;
            }

            return "";
        }

        public string GetAttribute(string name) {
            return this.FindAttributeValue(name);
        }

        public void FinishParsing() {
            this.ValidateEndState(true);
        }

        public void AppendRawText(string value) {
            this.AppendString(value);
        }

        public string LookupNamespace(string prefix) {
            if (this.CurrentNode != null) {
                return this.CurrentNode.LookupNamespace(prefix);
            }
            else if (this.DocumentRoot != null) {
                return this.DocumentRoot.LookupNamespace(prefix);
            }
            else {
                return "";
            }
        }

        public void ReadFromSource(SourceStream source) {
            try {
                System.IO.StreamReader reader = new System.IO.StreamReader(SourceStream.GetStream(source), System.Text.Encoding.GetEncoding(this.GetCharset()));
                char[] buffer = new char[4096];
                int count = 0;
                while ((count = reader.Read(buffer, 0, buffer.Length)) > 0) {
                    this.AppendChars(buffer, 0, count);
                }
            }
            catch (System.IO.IOException e) {
                throw new ServerException(e, 305, ServerException.GetMessage(e));
            }
        }

        public void ParseFile(string fileName) {
            System.IO.TextReader reader = null;
            try {
                reader = PlatformUtil.CreateTextReaderWithEncoding(new ReadOnlyFileStream(fileName), this.GetCharset());
                char[] buffer = new char[ReadBufferSize];
                int count = 0;
                while ((count = reader.Read(buffer, 0, buffer.Length)) > 0) {
                    int index = 0;
                    while (index < count) {
                        this.ProcessCharacter(buffer[index]);
                        index++;
                    }

                    this.WaitForTimeout();
                }

                if (this.DocumentRoot != null) {
                    this.SelectNode("/");
                }
            }
            catch (System.IO.IOException e) {
                throw new ServerException(e, 303, "Could not parse XML file: " + ServerException.GetMessage(e));
            }
            finally {
                if (reader != null) {
                    try {
                        reader.Close();
                    }
                    catch (System.IO.IOException) {
                    }
                }
            }
        }

        public void EndParsing() {
            this.EndDocument();
        }

        public void ParseText(string value) {
            DocumentReader reader = new DocumentReader();
            reader.Load(this, value);
        }

        public void ParseIntoDom(string value) {
            if (!this.buildDom || this.DocumentRoot == null) {
                throw new ServerException(210, "BuildDOM must have been enabled when parsing the file");
            }

            DocumentWriter writer = new DocumentWriter();
            writer.Save(this, value);
        }

        public void SetCharCapture(bool value) {
            this.CharBuffer = value ? new TextBuilder(ConnectionBase.MaxBufferSize) : null;
        }

        public bool IsCapturingChars() {
            return this.CharBuffer != null;
        }

        public ObjectList CurrentAttributes() {
            return this.CurrentNode != null ? this.CurrentNode.Attributes : this.Attributes;
        }

        internal void AddAttribute(string name, string namespaceUri, string prefix, string value) {
            this.Attributes.Add(new Attribute(name, namespaceUri, prefix, value));
        }

        public XmlNode GetElement(int index) {
            this.ValidateElementIndex(index);
            return this.CurrentNode.GetChildAt(index);
        }

        internal void ValidateElementIndex(int index) {
            if (!(index >= 0 && index < this.CurrentNode.GetChildCount())) {
                throw new ServerException(202, "Invalid ElementIndex.");
            }
        }

        public ObjectList ChildNodes() {
            if (this.CurrentNode == null) {
                return new ObjectList();
            }

            return this.CurrentNode.GetChildren();
        }

        public int ChildCount() {
            if (this.CurrentNode == null) {
                return 0;
            }

            return this.CurrentNode.GetChildCount();
        }

        public NamespaceDeclaration GetNamespaceAt(int index) {
            this.ValidateNamespaceIndex(index);
            return (NamespaceDeclaration)this.Namespaces.GetAt(index);
        }

        internal void ValidateNamespaceIndex(int index) {
            if (!(index >= 0 && index < this.Namespaces.CountItems())) {
                throw new ServerException(202, "Invalid NamespaceIndex.");
            }
        }

        public ObjectList NamespaceDeclarations() {
            return this.Namespaces;
        }

        public int NamespaceCount() {
            return this.Namespaces.CountItems();
        }

        public string NameCharacters() {
            return this.nameCharacters;
        }

        public void AppendNameCharacters(string characters) {
            if (characters == null) {
                return;
            }

            this.nameCharacters = this.nameCharacters + characters;
        }

        public string WhitespaceCharacters() {
            return this.whitespaceCharacters;
        }

        public void AppendWhitespaceCharacters(string characters) {
            if (characters == null) {
                return;
            }

            this.whitespaceCharacters = this.whitespaceCharacters + characters;
        }

        public int GetFlags() {
            return this.flags;
        }

        public void SetFlags(int value) {
            this.flags = value;
        }

        public bool PreserveNewlines() {
            return this.preserveNewlines;
        }

        public void SetPreserveNewlines(bool value) {
            this.preserveNewlines = value;
        }

        public bool IsBuildingDom() {
            return this.buildDom;
        }

        public void SetBuildDom(bool value) {
            this.buildDom = value;
            if (value) {
                this.trackElements = true;
            }
        }

        public bool IsTrackingElements() {
            return this.trackElements;
        }

        public void SetTrackElements(bool value) {
            this.trackElements = value;
        }

        public int CharCount() {
            return this.charCount;
        }

        public void WriteElement(string value, bool requireDom) {
            this.WriteElementWithFlush(value, requireDom, true);
        }

        public void WriteElementWithFlush(string value, bool requireDom, bool reset) {
            if (reset) {
                this.EndDocument();
            }

            this.SetBuildDom(true);
            this.AppendString(value);
            this.ValidateEndState(requireDom);
            this.SelectNode("/");
        }

        public void AppendString(string value) {
            for (int length = value.Length, index = 0; index < length; index++) {
                this.ProcessCharacter(value[index]);
            }
        }

        public void AppendChars(char[] chars, int offset, int count) {
            if (chars == null || offset < 0) {
                return;
            }

            if (offset + count > chars.Length) {
                count = chars.Length - offset;
            }

            int index = 0;
            while (index < count) {
                this.ProcessCharacter(chars[offset + index]);
                index++;
            }
        }

        public void FlushIfRequested(bool flush) {
            if (flush) {
                this.FlushText(FlushAsText);
            }
        }

        public void ResetIfRequested(bool flush) {
            if (flush) {
                this.FlushText(FlushAsText);
            }

            this.Reset();
        }

        public virtual void EndDocument() {
            this.FlushText(FlushAsText);
            this.Reset();
            this.currentXPath = "";
            this.ResolveAttributePrefix(null);
        }

        internal void ValidateEndState(bool requireDom) {
            this.FlushText(FlushTrimmed);
            if (this.trackElements) {
                if (this.OpenElements.CountItems() > 0) {
                    throw new ServerException(206, "Document contains unbalanced elements.");
                }
            }

            if (this.buildDom) {
                if (requireDom) {
                    if (this.DocumentRoot == null) {
                        throw new ServerException(210, "DOM tree unavailable: no XML markup was found in input text.");
                    }
                }
            }

            if (!(this.state == StateText || this.state == StateAfterTag)) {
                throw new ServerException(205, "Invalid end state for parser.");
            }
        }

        public string GetNodeStartText() {
            if (!(this.CurrentNode == null || this.CharBuffer == null)) {
                return this.GetCapturedText(this.CurrentNode.Ordinal, this.CurrentNode.Offset);
            }

            return "";
        }

        public string GetNodeEndText() {
            if (!(this.CurrentNode == null || this.CharBuffer == null)) {
                return this.GetCapturedText(this.CurrentNode.ContentStart, this.CurrentNode.Level);
            }

            return "";
        }

        public string GetCapturedText(int start, int end) {
            return TextCodec.Substring(this.CharBuffer, start, end);
        }

        public string CurrentName() {
            if (this.CurrentNode == null) {
                return "";
            }

            return this.CurrentNode.GetPath();
        }

        public string CurrentPrefix() {
            if (this.CurrentNode == null) {
                return "";
            }

            return this.CurrentNode.GetQualifiedName();
        }

        public string CurrentPath() {
            if (this.CurrentNode == null) {
                return "";
            }

            return this.CurrentNode.GetNewLine();
        }

        public string CurrentNodeType() {
            if (this.CurrentNode == null) {
                return "";
            }

            return this.CurrentNode.GetNamespaceUri();
        }

        public string ParentName() {
            if (this.CurrentNode == null || this.CurrentNode.GetParent() == null) {
                return "";
            }

            return this.CurrentNode.GetParent().GetQualifiedName();
        }

        public int ChildIndex() {
            if (this.CurrentNode == null) {
                return 0;
            }

            return this.CurrentNode.GetFrameworkName();
        }

        public string CurrentNodeText() {
            if (this.CurrentNode == null) {
                return "";
            }

            return this.CurrentNode.GetPrefix();
        }

        public string CurrentNodeValue() {
            if (this.CurrentNode == null) {
                return "";
            }

            return this.CurrentNode.Content.ToText();
        }

        public string CurrentXPath() {
            return this.currentXPath;
        }

        public bool HasPath(string path) {
            if ((path == null || path.Equals("")) || path.Equals(".")) {
                return false;
            }

            if (this.DocumentRoot == null) {
                return false;
            }

            return this.FindNode(path) != null;
        }

        public XmlNode FindNode(string path) {
            bool absolute = false;
            if (path.StartsWith("/")) {
                absolute = true;
                path = TextCodec.Substring(path, 1);
            }

            XmlNode node = null;
            if (!absolute && this.CurrentNode != null) {
                node = this.CurrentNode;
            }
            else {
                node = this.DocumentRoot;
            }

            StringTokenizer tokens = new StringTokenizer(path, "/");
            if (tokens.HasMoreTokens() && node != null) {
                node = node.Select(tokens, absolute);
            }

            return node;
        }

        public void SelectNode(string path) {
            if (!this.TrySelectNode(path)) {
                throw new ServerException(207, "Invalid XPath.");
            }
        }

        public bool TrySelectNode(string path) {
            if ((path == null || path.Equals("")) || path.Equals(".")) {
                return false;
            }

            if (this.DocumentRoot == null) {
                throw new ServerException(210, "DOM tree unavailable (set BuildDOM to true and reparse).");
            }

            XmlNode node = this.FindNode(path);
            if (node != null) {
                this.CurrentNode = node;
                this.Attributes = this.CurrentNode.Attributes;
                this.Namespaces = this.CurrentNode.Namespaces;
                if (this.resolveXPathOnSet) {
                    path = node.GetAbsolutePath();
                }

                this.currentXPath = path;
            }

            return node != null;
        }

        private bool IsWhitespace(char c) {
            switch (c) {
            case ' ':
            case '\t':
            case '\n':
            case '\r':
            case '\f':
                return true;
            }

            return this.whitespaceCharacters.IndexOf(c) != -1;
        }

        private bool IsNameChar(char c) {
            return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || (c == '.') || (c == '-') || (c == '_') || (c == ':') || this.nameCharacters.IndexOf(c) != -1;
        }

        private bool IsNameStartChar(char c) {
            return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c == '_') || (c == ':');
        }

        private bool IsValidName(TextBuilder name) {
            return true;
        }

        private void AppendText(char c) {
            this.text.AppendChar(c);
        }

        private void AppendText(string value) {
            this.text.AppendString(value);
        }

        private void FlushText(int mode) {
            if (this.text.Length == 0) {
                return;
            }

            switch (mode) {
            case FlushAsText: {
                    string content = this.text.ToText();
                    this.OnEntity(content);
                    if (this.buildDom && this.DocumentRoot != null) {
                        this.DocumentRoot.Content.AppendString(content);
                    }
                }

                break;
            case FlushAsWhitespace: {
                    this.OnComment(this.text.ToText());
                }

                break;
            case FlushTrimmed: {
                    int end = this.text.Length;
                    while (end > 0 && this.IsWhitespace(TextCodec.CharAt(this.text, end - 1))) {
                        end--;
                    }

                    if (end > 0) {
                        string content = TextCodec.Substring(this.text, 0, end);
                        this.OnEntity(content);
                        if (this.buildDom && this.DocumentRoot != null) {
                            this.DocumentRoot.Content.AppendString(content);
                        }
                    }

                    if (end < this.text.Length) {
                        this.OnComment(TextCodec.Substring(this.text, end));
                    }
                }

                break;
            case FlushLine: {
                    int end = this.text.Length;
                    while (end > 0 && this.IsWhitespace(TextCodec.CharAt(this.text, end - 1))) {
                        end--;
                    }

                    if (end > 0) {
                        string content = TextCodec.Substring(this.text, 0, end);
                        this.OnEntity(content);
                        if (this.buildDom && this.DocumentRoot != null) {
                            this.DocumentRoot.Content.AppendString(content);
                        }
                    }

                    this.text = new TextBuilder(TextCodec.Substring(this.text, end));
                }

                return;
            }

            this.text.Truncate(0);
        }

        private void DecodeEntity(char terminator) {
            this.FlushText(FlushAsText);
            this.entityValue.Truncate(0);
            string name = this.entityName.ToText();
            if (name.Length > 0) {
                if (name.Equals("lt")) {
                    this.entityValue.AppendString("<");
                }
                else if (name.Equals("gt")) {
                    this.entityValue.AppendString(">");
                }
                else if (name.Equals("amp")) {
                    this.entityValue.AppendString("&");
                }
                else if (name.Equals("apos")) {
                    this.entityValue.AppendString("'");
                }
                else if (name.Equals("quot")) {
                    this.entityValue.AppendString("\"");
                }
                else if (name.StartsWith("#")) {
                    try {
                        string digits = TextCodec.Substring(name, 1);
                        char decoded = (digits.StartsWith("x") || digits.StartsWith("X")) ? (char)int.Parse(digits.Substring(1), System.Globalization.NumberStyles.HexNumber) : (char)int.Parse(digits);
                        this.entityValue.AppendChar(decoded);
                    }
                    catch (System.Exception) {
                    }
                }
            }

            if (this.entityValue.Length == 0) {
                this.entityValue.AppendChar('&');
                this.entityValue.AppendString(name);
                if (terminator == ';') {
                    this.entityValue.AppendChar(terminator);
                }
            }

            this.OnCharData(name, this.entityValue);
            this.entityName.Truncate(0);
        }

        private void BeginStartTag() {
            this.FlushText(FlushAsText);
            this.elementName = this.token.ToText();
            this.token.Truncate(0);
            this.attributeName = "";
            this.PushNamespaceScope();
            if (this.trackElements) {
                this.OpenElements.Append(this.elementName);
            }
        }

        private void EndAttributeName() {
            this.attributeName = this.token.ToText();
            this.token.Truncate(0);
        }

        private void EndAttribute() {
            if (this.trackElements && this.attributeName.StartsWith("xmlns")) {
                string prefix = "";
                int separator = this.attributeName.IndexOf(":");
                if (separator > 0) {
                    prefix = TextCodec.Substring(this.attributeName, separator + 1);
                }

                string uri = this.token.ToText();
                NamespaceDeclaration declaration = new NamespaceDeclaration(uri, prefix);
                if (prefix.Equals("xmlns")) {
                    this.defaultNamespace = declaration;
                }

                if (this.collectNamespaces) {
                    this.Namespaces.Add(declaration);
                }

                this.AddToCurrentScope(declaration);
                this.OnAttribute(prefix, uri);
            }
            else {
                QualifiedName name = null;
                try {
                    name = this.ResolveAttributeName(this.attributeName);
                }
                catch (ServerException) {
                    name = new QualifiedName(this.attributeName);
                }

                this.AddAttribute(name.LocalName, name.NamespaceUri, name.Prefix, this.token.ToText());
            }

            this.attributeName = "";
            this.token.Truncate(0);
        }

        private void HandleEmptyElement() {
            this.token.Truncate(0);
            this.token.AppendString(this.elementName);
            this.StartElement(XmlTextParser.EmptyElement);
            this.EndElement(XmlTextParser.EmptyElement);
        }

        private void StartElement(bool isEmpty) {
            QualifiedName name = null;
            if (this.trackElements) {
                name = this.ResolveElementName(this.elementName);
            }
            else {
                name = new QualifiedName(this.elementName);
            }

            if (TextCodec.EqualsIgnoreCase(this.elementName, "SCRIPT")) {
                this.inScript = true;
            }

            this.OnStartElementWithPrefix(name.NamespaceUri, name.LocalName, this.elementName, isEmpty);
            if (this.buildDom) {
                this.DocumentRoot = new XmlNode(this.DocumentRoot, name, this.Attributes, this.Namespaces, this.tagStart, this.charCount);
            }

            this.Attributes = new ObjectList();
            this.elementName = "";
        }

        private void EndElement(bool isEmpty) {
            this.FlushText(FlushAsText);
            string qualifiedName = this.token.ToText();
            QualifiedName name = null;
            if (this.trackElements) {
                name = this.ResolveElementName(qualifiedName);
            }
            else {
                name = new QualifiedName(qualifiedName);
            }

            if (this.inScript) {
                if (TextCodec.EqualsIgnoreCase(qualifiedName, "SCRIPT")) {
                    this.inScript = false;
                }
            }

            this.OnEndElementWithPrefix(name.NamespaceUri, name.LocalName, qualifiedName, isEmpty);
            if (this.buildDom && this.DocumentRoot != null) {
                this.DocumentRoot.Offset = this.charCount;
                if (isEmpty) {
                    this.DocumentRoot.Level = this.DocumentRoot.ContentStart;
                }
                else {
                    this.DocumentRoot.Level = this.tagStart;
                }

                if (this.DocumentRoot.GetParent() != null) {
                    this.DocumentRoot.GetParent().AppendChild(this.DocumentRoot);
                    this.DocumentRoot = this.DocumentRoot.GetParent();
                }
            }

            if (this.trackElements) {
                if (this.OpenElements.IsEmpty() || !qualifiedName.Equals(this.OpenElements.Last())) {
                    throw new ServerException(201, "Unbalanced element tag: " + qualifiedName);
                }

                this.OpenElements.SetLength(this.OpenElements.CountItems() - 1);
                ObjectList scope = (ObjectList)this.NamespaceScopes.ItemAt(this.NamespaceScopes.CountItems() - 1);
                if (scope != null) {
                    for (int index = 0; index < scope.CountItems(); index++) {
                        NamespaceDeclaration declaration = (NamespaceDeclaration)scope.ItemAt(index);
                        this.OnStartElement(declaration.GetDotNetLabel());
                    }
                }
            }

            this.PopNamespaceScope();
            this.defaultNamespace = this.FindNamespaceDeclaration("") ?? this.emptyNamespace;
            this.token.Truncate(0);
        }

        private void EndComment() {
            this.FlushText(FlushAsText);
            this.OnProcessingInstruction(this.token.ToText());
            this.token.Truncate(0);
        }

        private void EndProcessingInstruction() {
            this.FlushText(FlushAsText);
            string content = this.token.ToText();
            int space = content.IndexOf(" ");
            if (space > -1) {
                string parameters = TextCodec.Substring(content, space + 1);
                RegexMatchCursor match = XmlTextParser.AttributePattern.Matcher(parameters);
                if (match.HasMatch()) {
                    do {
                        string name = match.GetGroupValue(1);
                        string value = match.GetGroupValue(3);
                        if (TextCodec.EqualsIgnoreCase(name, "encoding")) {
                            this.SetCharset(value);
                        }

                        this.Attributes.Add(new Attribute(name, "", "", value));
                    }
                    while (match.MoveNext());
                }
            }

            this.OnDeclaration(content);
            this.Attributes.Clear();
            this.token.Truncate(0);
        }

        private void EndDocType() {
            this.FlushText(FlushAsText);
            this.OnDocType(this.token.ToText());
            this.token.Truncate(0);
        }

        private void EndSection() {
            this.OnAttributeWithValue(this.token.ToText().Trim(), this.text.ToText());
            if (this.buildDom && this.token.ToText().Equals("CDATA") && this.DocumentRoot != null) {
                this.DocumentRoot.Content.AppendBuilder(this.text);
            }

            this.token.Truncate(0);
            this.text.Truncate(0);
        }

        private QualifiedName ResolveElementName(string qualifiedName) {
            QualifiedName name = this.FindQualifiedName(qualifiedName);
            if (name != null) {
                string uri = this.ResolveElementPrefix(name.Prefix);
                if (uri != name.NamespaceUri) {
                    name = this.RegisterName(qualifiedName, name.Prefix, name.LocalName, uri);
                }
            }
            else {
                string fullName = qualifiedName;
                int separator = fullName.IndexOf(':');
                string localName = TextCodec.Substring(fullName, separator + 1);
                string prefix = "";
                if (separator > 0) {
                    prefix = TextCodec.Substring(fullName, 0, separator);
                }

                string uri = this.ResolveElementPrefix(prefix);
                name = this.RegisterName(qualifiedName, prefix, localName, uri);
            }

            return name;
        }

        private string ResolveElementPrefix(string prefix) {
            NamespaceDeclaration declaration = this.FindNamespaceDeclaration(prefix);
            if (declaration == null && (prefix == null || prefix.Length == 0)) {
                return "";
            }

            if (declaration == null) {
                ServerException error = new ServerException(202, "Unknown element prefix (can't find namespace).");
                if (!this.IgnoreBadElementPrefixes()) {
                    throw error;
                }

                this.RaiseError(error);
                return "";
            }

            return declaration.GetDotNetLabel();
        }

        private string ResolveAttributePrefix(string prefix) {
            if (prefix == null || prefix.Length == 0) {
                return "";
            }

            NamespaceDeclaration declaration = this.FindNamespaceDeclaration(prefix);
            if (declaration == null) {
                ServerException error = new ServerException(203, "Unknown attribute prefix (can't find namespace).");
                if (!this.IgnoreBadAttributePrefixes()) {
                    throw error;
                }

                this.RaiseError(error);
                return "";
            }

            return declaration.GetDotNetLabel();
        }

        private QualifiedName FindQualifiedName(string qualifiedName) {
            return (QualifiedName)PlatformUtil.GetDictionaryValue(this.PrefixMap, qualifiedName);
        }

        internal QualifiedName RegisterName(string qualifiedName, string prefix, string localName, string namespaceUri) {
            string key = qualifiedName;
            if ((namespaceUri != null && namespaceUri.Length > 0)) {
                key = key + ":" + namespaceUri;
            }

            QualifiedName name = (QualifiedName)PlatformUtil.GetDictionaryValue(this.PrefixMap, key);
            if (name == null) {
                name = new QualifiedName(prefix, localName, namespaceUri, qualifiedName);
                PlatformUtil.SetDictionaryValue(this.PrefixMap, key, name);
                if ((namespaceUri != null && namespaceUri.Length > 0)) {
                    PlatformUtil.SetDictionaryValue(this.PrefixMap, qualifiedName, name);
                }
            }

            return name;
        }

        private void PopNamespaceScope() {
            if (this.NamespaceScopes.CountItems() > 0) {
                this.NamespaceScopes.SetLength(this.NamespaceScopes.CountItems() - 1);
            }
        }

        private void PushNamespaceScope() {
            this.NamespaceScopes.Add(null);
        }

        private void AddToCurrentScope(NamespaceDeclaration declaration) {
            int last = this.NamespaceScopes.CountItems() - 1;
            ObjectList scope = (ObjectList)this.NamespaceScopes.ItemAt(last);
            if (scope == null) {
                scope = new ObjectList();
                this.NamespaceScopes.SetAt(scope, last);
            }

            scope.Add(declaration);
        }

        private NamespaceDeclaration FindNamespaceDeclaration(string prefix) {
            prefix = (prefix == null ? "" : prefix);
            int level = this.NamespaceScopes.CountItems() - 1;
            while (level >= 0) {
                ObjectList scope = (ObjectList)this.NamespaceScopes.ItemAt(level);
                if (scope != null) {
                    for (int index = 0; index < scope.CountItems(); index++) {
                        NamespaceDeclaration declaration = (NamespaceDeclaration)scope.ItemAt(index);
                        if (prefix.Equals(declaration.GetFrameworkName())) {
                            return declaration;
                        }
                    }
                }

                level--;
            }

            return null;
        }

        private QualifiedName ResolveAttributeName(string qualifiedName) {
            QualifiedName name = this.FindQualifiedName(qualifiedName);
            if (name != null) {
                string uri = this.ResolveAttributePrefix(name.Prefix);
                if (uri != name.NamespaceUri) {
                    name = this.RegisterName(qualifiedName, name.Prefix, name.LocalName, uri);
                }
            }
            else {
                string localName = qualifiedName;
                string namespaceUri = "";
                string prefix = "";
                int separator = qualifiedName.IndexOf(':');
                if (separator > 0) {
                    prefix = TextCodec.Substring(qualifiedName, 0, separator);
                    if (prefix.Equals("xml")) {
                        namespaceUri = "http://www.w3.org/XML/1998/namespace";
                    }

                    localName = TextCodec.Substring(qualifiedName, separator + 1);
                }

                if (namespaceUri.Length == 0) {
                    namespaceUri = this.ResolveAttributePrefix(prefix);
                }

                name = this.RegisterName(qualifiedName, prefix, localName, namespaceUri);
            }

            return name;
        }

        protected internal virtual void ProcessCharacter(char c) {
            if (this.CharBuffer != null) {
                this.CharBuffer.AppendChar(c);
            }

            this.charCount++;
            this.HandleCharacter(c);
        }

        private void HandleCharacter(char c) {
            if (this.state == StateAfterTag && !this.IsWhitespace(c)) {
                this.FlushText(FlushAsWhitespace);
                this.state = StateText;
            }

            if (this.state == StateOpenAngle) {
                this.tagStart = this.charCount - 2;
                if (!(this.IsNameStartChar(c) || c == '/' || c == '?' || c == '!')) {
                    this.AppendText('<');
                    this.state = StateText;
                    this.HandleCharacter(c);
                    return;
                }

                this.state = StateElementName;
            }

            switch (this.state) {
            case StateAfterTag:
                this.AppendText(c);
                break;
            case StateText:
                switch (c) {
                case '&':
                    this.entityName.Truncate(0);
                    this.state = StateTextEntity;
                    break;
                case '<':
                    this.FlushText(FlushTrimmed);
                    this.token.Truncate(0);
                    this.state = StateOpenAngle;
                    break;
                case '\n':
                    this.AppendText(c);
                    if (this.preserveNewlines) {
                        this.FlushText(FlushLine);
                    }

                    break;
                default:
                    this.AppendText(c);
                    break;
                }

                break;
            case StateTextEntity:
                if (this.IsNameChar(c) || c == '#') {
                    this.entityName.AppendChar(c);
                }
                else {
                    this.DecodeEntity(c);
                    this.AppendText(this.entityValue.ToText());
                    this.state = StateText;
                    if (c != ';') {
                        this.HandleCharacter(c);
                        return;
                    }
                }

                break;
            case StateUnquotedValueEntity:
                if (this.IsNameChar(c) || c == '#') {
                    this.entityName.AppendChar(c);
                }
                else {
                    this.DecodeEntity(c);
                    this.token.AppendString(this.entityValue.ToText());
                    this.state = StateUnquotedValue;
                    if (c != ';') {
                        this.HandleCharacter(c);
                        return;
                    }
                }

                break;
            case StateSingleQuotedValueEntity:
                if (this.IsNameChar(c) || c == '#') {
                    this.entityName.AppendChar(c);
                }
                else {
                    this.DecodeEntity(c);
                    this.token.AppendString(this.entityValue.ToText());
                    this.state = StateSingleQuotedValue;
                    if (c != ';') {
                        this.HandleCharacter(c);
                        return;
                    }
                }

                break;
            case StateDoubleQuotedValueEntity:
                if (this.IsNameChar(c) || c == '#') {
                    this.entityName.AppendChar(c);
                }
                else {
                    this.DecodeEntity(c);
                    this.token.AppendString(this.entityValue.ToText());
                    this.state = StateDoubleQuotedValue;
                    if (c != ';') {
                        this.HandleCharacter(c);
                        return;
                    }
                }

                break;
            case StateProcessingInstruction:
                if (c == '>' && this.lastChar == '?') {
                    this.token.Truncate(this.token.Length - 1);
                    this.EndProcessingInstruction();
                    this.state = StateAfterTag;
                }
                else {
                    this.token.AppendChar(c);
                }

                break;
            case StateCommentStart:
                if (c == '-') {
                    this.token.Truncate(0);
                    this.state = StateComment;
                }
                else {
                    this.state = StateDocType;
                    this.token.AppendChar(c);
                }

                break;
            case StateComment:
                if (c == '-') {
                    this.state = StateCommentDash;
                }
                else {
                    this.token.AppendChar(c);
                }

                break;
            case StateCommentDash:
                if (c == '-') {
                    this.EndComment();
                    this.state = StateCommentEnd;
                }
                else {
                    this.token.AppendChar(this.lastChar);
                    this.token.AppendChar(c);
                    this.state = StateComment;
                }

                break;
            case StateCommentEnd:
                if (this.htmlComments) {
                    if (c == '-') {
                        this.state = StateCommentStart;
                        break;
                    }

                    if (char.IsWhiteSpace(c)) {
                        break;
                    }
                }

                if (c != '>') {
                    throw new ServerException(204, "Invalid XML: extra characters in comment declaration.");
                }

                this.state = StateAfterTag;
                break;
            case StateSection:
                if (c == '[') {
                    this.state = StateCData;
                    break;
                }

                if (c == '>' && this.lastChar == ']') {
                    this.token.Truncate(this.token.Length - 1);
                    this.EndSection();
                    this.state = StateText;
                }
                else {
                    this.token.AppendChar(c);
                }

                break;
            case StateCData:
                if (c == '>' && this.lastChar == ']' && this.previousChar == ']') {
                    this.text.Truncate(this.text.Length - 2);
                    this.EndSection();
                    this.state = StateText;
                }
                else {
                    this.text.AppendChar(c);
                }

                break;
            case StateBang:
                if (c == '[') {
                    this.state = StateSection;
                }
                else if (c == '-') {
                    this.token.AppendChar(c);
                    this.state = StateCommentStart;
                }
                else if (c == '>') {
                    this.state = StateAfterTag;
                }
                else {
                    this.state = StateDocType;
                    this.token.AppendChar(c);
                }

                break;
            case StateDocType:
                if (c == '>') {
                    this.state = StateAfterTag;
                    this.EndDocType();
                    break;
                }

                if (c == '[') {
                    this.state = StateDocTypeSubset;
                }
                else if (c == '"') {
                    this.state = StateDocTypeQuote;
                }
                else if (c == '\'') {
                    this.state = StateDocTypeApos;
                }

                this.token.AppendChar(c);
                break;
            case StateDocTypeSubset:
                if (c == ']') {
                    this.state = StateDocType;
                }

                this.token.AppendChar(c);
                break;
            case StateDocTypeApos:
                if (c == '\'') {
                    this.state = StateDocType;
                }

                this.token.AppendChar(c);
                break;
            case StateDocTypeQuote:
                if (c == '"') {
                    this.state = StateDocType;
                }

                this.token.AppendChar(c);
                break;
            case StateElementName:
                if (this.IsNameChar(c)) {
                    this.token.AppendChar(c);
                }
                else if (c == '!') {
                    this.token.Truncate(0);
                    this.FlushText(FlushAsText);
                    this.state = StateBang;
                }
                else if (c == '?') {
                    this.token.Truncate(0);
                    this.FlushText(FlushAsText);
                    this.state = StateProcessingInstruction;
                }
                else if (c == '/' && this.lastChar == '<') {
                    this.state = StateEndTagName;
                }
                else if (this.inScript) {
                    this.AppendText('<');
                    this.AppendText(this.token.ToText());
                    this.state = StateText;
                    this.HandleCharacter(c);
                    return;
                }
                else if (!this.IsValidName(this.token)) {
                    this.AppendText('<');
                    this.AppendText(this.token.ToText());
                    this.state = StateText;
                    this.HandleCharacter(c);
                    return;
                }
                else {
                    this.BeginStartTag();
                    if (c == '>') {
                        if (this.lastChar == '/') {
                            this.HandleEmptyElement();
                        }
                        else {
                            this.StartElement(XmlTextParser.NonEmptyElement);
                        }

                        this.state = StateAfterTag;
                    }
                    else {
                        this.state = StateInTag;
                    }
                }

                break;
            case StateInTag:
                if (this.IsWhitespace(c) || c == '/') {
                    break;
                }

                if (c == '>') {
                    if (this.lastChar == '/') {
                        this.HandleEmptyElement();
                    }
                    else {
                        this.StartElement(XmlTextParser.NonEmptyElement);
                    }

                    this.state = StateAfterTag;
                }
                else {
                    this.token.AppendChar(c);
                    this.state = StateAttributeName;
                }

                break;
            case StateAttributeName:
                if (this.IsWhitespace(c) || c == '>' || c == '=' || c == '/') {
                    this.EndAttributeName();
                    if (this.IsWhitespace(c)) {
                        this.state = StateAfterAttributeName;
                    }
                    else {
                        if (c != '=') {
                            this.EndAttribute();
                        }

                        if (c == '>') {
                            if (this.lastChar == '/') {
                                this.HandleEmptyElement();
                            }
                            else {
                                this.StartElement(XmlTextParser.NonEmptyElement);
                            }

                            this.state = StateAfterTag;
                        }
                        else {
                            this.state = c == '=' ? StateBeforeValue : StateAfterAttributeName;
                        }
                    }
                }
                else {
                    this.token.AppendChar(c);
                }

                break;
            case StateAfterAttributeName:
                if (this.IsWhitespace(c)) {
                    break;
                }

                switch (c) {
                case '>':
                    this.EndAttribute();
                    if (this.lastChar == '/') {
                        this.HandleEmptyElement();
                    }
                    else {
                        this.StartElement(XmlTextParser.NonEmptyElement);
                    }

                    this.state = StateAfterTag;
                    break;
                case '=':
                    this.state = StateBeforeValue;
                    break;
                default:
                    this.EndAttribute();
                    this.token.AppendChar(c);
                    this.state = StateAttributeName;
                    break;
                }

                break;
            case StateBeforeValue:
                if (this.IsWhitespace(c)) {
                    break;
                }

                switch (c) {
                case '>':
                    if (this.trackElements) {
                        throw new ServerException(204, "Invalid XML markup.");
                    }

                    this.EndAttribute();
                    if (this.lastChar == '/') {
                        this.HandleEmptyElement();
                    }
                    else {
                        this.StartElement(XmlTextParser.NonEmptyElement);
                    }

                    this.state = StateAfterTag;
                    break;
                case '\'':
                    this.state = StateSingleQuotedValue;
                    break;
                case '"':
                    this.state = StateDoubleQuotedValue;
                    break;
                case '&':
                    this.entityName.Truncate(0);
                    this.state = StateUnquotedValueEntity;
                    break;
                default:
                    this.token.AppendChar(c);
                    this.state = StateUnquotedValue;
                    break;
                }

                break;
            case StateUnquotedValue:
                if (c == '&') {
                    this.entityName.Truncate(0);
                    this.state = StateUnquotedValueEntity;
                }
                else if (this.IsWhitespace(c) || c == '>') {
                    if (c == '>' && this.lastChar == '/') {
                        this.token.Truncate(this.token.Length - 1);
                    }

                    this.EndAttribute();
                    if (c == '>') {
                        if (this.lastChar == '/') {
                            this.HandleEmptyElement();
                        }
                        else {
                            this.StartElement(XmlTextParser.NonEmptyElement);
                        }

                        this.state = StateAfterTag;
                    }
                    else {
                        this.state = StateInTag;
                    }
                }
                else {
                    this.token.AppendChar(c);
                }

                break;
            case StateSingleQuotedValue:
                switch (c) {
                case '&':
                    this.entityName.Truncate(0);
                    this.state = StateSingleQuotedValueEntity;
                    break;
                case '\'':
                    this.EndAttribute();
                    this.state = StateInTag;
                    break;
                default:
                    this.token.AppendChar(c);
                    break;
                }

                break;
            case StateDoubleQuotedValue:
                switch (c) {
                case '&':
                    this.entityName.Truncate(0);
                    this.state = StateDoubleQuotedValueEntity;
                    break;
                case '"':
                    this.EndAttribute();
                    this.state = StateInTag;
                    break;
                default:
                    this.token.AppendChar(c);
                    break;
                }

                break;
            case StateEndTagName:
                if (this.lastChar == '/' && !this.IsNameStartChar(c)) {
                    this.AppendText("</");
                    this.state = StateText;
                    this.HandleCharacter(c);
                }
                else if (this.IsNameChar(c)) {
                    this.token.AppendChar(c);
                }
                else {
                    this.state = StateAfterEndTagName;
                    this.HandleCharacter(c);
                }

                break;
            case StateAfterEndTagName:
                if (!this.IsWhitespace(c)) {
                    if (!this.IsValidName(this.token)) {
                        this.AppendText("</");
                        this.AppendText(this.token.ToText());
                        this.state = StateText;
                        this.HandleCharacter(c);
                        return;
                    }

                    this.EndElement(XmlTextParser.NonEmptyElement);
                    this.state = c != '>' ? StateEndTagTrailer : StateAfterTag;
                }

                break;
            case StateEndTagTrailer:
                if (this.trackElements) {
                    throw new ServerException(204, "Invalid XML markup.");
                }

                if (c == '>') {
                    this.state = StateText;
                }

                break;
            }

            this.previousChar = this.lastChar;
            this.lastChar = c;
            this.ThrowPendingErrors();
        }

        public virtual void OnEntity(string value) {
            if (this.handler != null) {
                this.handler.OnRawData(TextCodec.GetBytes(value, this.GetCharset()));
            }
        }

        public virtual void OnAttribute(string prefix, string uri) {
            if (this.handler != null) {
                this.handler.OnResponse(prefix, uri);
            }
        }

        public virtual void OnStartElement(string value) {
            if (this.handler != null) {
                this.handler.OnStatus(value);
            }
        }

        public virtual void OnComment(string value) {
            if (this.handler != null) {
                this.handler.OnMessage(value);
            }
        }

        public virtual void OnCharData(string name, TextBuilder value) {
            if (this.handler != null) {
                string[] values;
                string[] buffer = new string[1];
                buffer[0] = value.ToText();
                values = buffer;
                this.handler.OnListing(name, values);
                value.Truncate(0);
                value.AppendString(values[0]);
            }
        }

        public virtual void OnStartElementWithPrefix(string namespaceUri, string localName, string qualifiedName, bool isEmpty) {
            if (this.handler != null) {
                this.handler.DispatchReply(namespaceUri, localName, qualifiedName, isEmpty);
            }
        }

        public virtual void OnEndElementWithPrefix(string namespaceUri, string localName, string qualifiedName, bool isEmpty) {
            if (this.handler != null) {
                this.handler.HandleReply(namespaceUri, localName, qualifiedName, isEmpty);
            }
        }

        public virtual void OnDeclaration(string value) {
            if (this.handler != null) {
                this.handler.OnDirectory(value);
            }
        }

        public virtual void OnProcessingInstruction(string value) {
            if (this.handler != null) {
                this.handler.OnError(value);
            }
        }

        public virtual void OnAttributeWithValue(string sectionId, string value) {
            if (this.handler != null) {
                this.handler.OnNotice(sectionId, value);
            }
        }

        public virtual void OnDocType(string value) {
            if (this.handler != null) {
                this.handler.OnProgress(value);
            }
        }

        public override void Report(int code, string message) {
            if (this.handler != null) {
                this.handler.Report(code, message);
            }
        }
    }
}
