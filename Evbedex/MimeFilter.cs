/*
 * Reads a mail file and writes the decoded text parts of a MIME 1.0 multipart message to an output
 * file. MailStreamReader splits the input into CRLF-terminated lines and keeps one line of
 * lookahead, which ReadHeader uses to join folded header lines. The MimeFilter constructor does
 * all the work: it collects the top-level headers and takes the outer boundary, then loops with
 * GetNextContentType over part headers, streaming each text/ part through MimePart. A stack of
 * boundaries tracks multipart nesting; a boundary is pushed for each nested multipart and popped
 * when its closing delimiter is seen. Input without a MIME-Version 1.0 header is copied unchanged.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace Evbedex
{
	public class MailStreamReader{
		private const int BUFFER_SIZE=8192;
		private char[] buffer;
		private int bufferOffset;
		private int bufferAvail;
		
		/// <summary>
		/// Holds one line read ahead by PeekLine; stringBufferAvail is true while that line has not
		/// yet been consumed by ReadLine.
		/// </summary>
		private String stringBuffer;
		private bool stringBufferAvail;
		private bool headersAvail;
		private StreamReader stream;
		public MailStreamReader(String File){
			Open(File,BUFFER_SIZE);
		}
		public MailStreamReader(String File, int BuffSize){
			Open(File,BuffSize);
		}
		private void Open(String File, int BuffSize){
			stream=new StreamReader(File,Encoding.ASCII,false,BuffSize);
			bufferOffset=0;
			// A negative count makes the first PeekLine call FillBuffer.
			bufferAvail=-1;
			buffer=new char[BuffSize];
			stringBuffer="";
			stringBufferAvail=false;
			headersAvail=true;
		}
		public void Close(){
			stream.Close();
		}
		/// <summary>
		/// Returns the name and value split at the first colon, so "Subject: a: b" gives "Subject"
		/// and " a: b". Continuation lines that start with a space or tab are appended. The first
		/// line without a colon (such as the blank CRLF line) ends the headers: it is left unread,
		/// and every later call returns null.
		/// </summary>
		public String[] ReadHeader(){
			if(!headersAvail)return null;
			String buff=PeekLine();
			if(buff!=null&&Regex.Match(buff,":").Success){
				buff=ReadLine();
			}else{
				headersAvail=false;
				return null;
			}
			String next;
			while ((next=PeekLine())!=null){
				if(Regex.Match(next,@"(^\t|^ )").Success){
					buff+=ReadLine();
				}else{
					break;
				}
			}
			// Turns each CRLF, each tab and each run of two or more whitespace characters into one
			// space, so a folded value becomes a single line.
			buff=Regex.Replace(buff,@"(\r\n|\s{2,}|\t)"," ");
			return buff.Split(new char[] {':'},2);
		}
		public String ReadBodyLine(){
			return ReadLine();
		}
		private int FillBuffer(){
			bufferAvail=stream.Read(buffer,0,buffer.Length);
			bufferOffset=0;
			return bufferAvail;
		}
		/// <summary>
		/// Consumes the lookahead line if there is one; otherwise reads a fresh line through
		/// PeekLine and marks it consumed at once.
		/// </summary>
		private String ReadLine(){
			if(stringBufferAvail){
				stringBufferAvail=false;
				return stringBuffer;
			}else{
				PeekLine();
				stringBufferAvail=false;
				return stringBuffer;
			}
		}
		/// <summary>
		/// Scans the char buffer from bufferOffset for CRLF and refills it as needed, so a line may
		/// span several reads. A CR not followed by LF is kept as text. The line is returned with
		/// "\r\n" appended. At end of input, characters after the last CRLF are not returned and
		/// the call yields null.
		/// </summary>
		public String PeekLine(){
			if(stringBufferAvail)return stringBuffer;
			StringBuilder buff=new StringBuilder("");
			int charPos=0;
			bool lineFound=false;
			if(bufferAvail<=0)FillBuffer();
			while(bufferAvail>0){
				for(charPos=bufferOffset;charPos<bufferAvail;charPos++){
					if(buffer[charPos]=='\r'){
						if(charPos+1>=bufferAvail){
							// The CR is the last buffered char, so the LF is looked for in the
							// underlying reader and consumed there; the next PeekLine then refills
							// the buffer past it.
							if(stream.Peek()==10){
								stream.Read();
								lineFound=true;
								break;
							}else{
								buff.Append('\r');
							}
						}else{
							if(buffer[charPos+1]=='\n'){
								charPos++;
								lineFound=true;
								break;
							}else{
								buff.Append('\r');
							}
						}
					}else{
						buff.Append(buffer[charPos]);
					}
				}
				if(lineFound)break;
				FillBuffer();
			}
			if(!lineFound){
				stringBufferAvail=false;
				stringBuffer=null;
				return null;
			}
			bufferOffset=charPos+1;
			
			buff.Append("\r\n");
			stringBufferAvail=true;
			stringBuffer=buff.ToString();
			return stringBuffer;
		}
	}
	public class MimeFilter{
		private MailStreamReader inStream;
		private StreamWriter outStream;

		private Hashtable headers;
		private Regex commentsFilter=new Regex(@"\([^\)]*\)");
		private Regex acceptableHeaders=new Regex(@"^(To|From|Reply-To|Resent-*|Sender|CC|BCC|Date|Subject)",RegexOptions.IgnoreCase);
		
		private ContentType mainContentType,currentContent;
		
		private Stack boundaries;
		
		#pragma warning disable 168
		public MimeFilter(String inFile, String outFile){
			// Case-insensitive keys let "content-type" and "Content-Type" find the same entry.
			headers=new Hashtable(new CaseInsensitiveHashCodeProvider(),
				new CaseInsensitiveComparer());;
			inStream=new MailStreamReader(inFile);
			outStream=new StreamWriter(outFile);
			boundaries=new Stack();
				
			ReadHeaders();
			if(!AnalyzeMimeHeader()){
				Close();
				// The output writer is closed first, because it still holds outFile open and the
				// copy overwrites that file.
				File.Copy(inFile,outFile,true);
				return;
			}
			try{
				mainContentType=GetMainContentType();
			}catch(Exception e){
				Close();
				return;
			}
			if(mainContentType==ContentType.Empty){
				Close();
				return;
			}
			
			// The outer boundary stays at the bottom of the stack; GetNextContentType pops only
			// while more than one entry remains.
			boundaries.Push(mainContentType.Boundary);
			while((currentContent=GetNextContentType())!=ContentType.Empty){
				if (Regex.Match(currentContent.Type, @"multipart/", RegexOptions.IgnoreCase).Success&&currentContent.Boundary!=""&&currentContent.Boundary!=null) {
					boundaries.Push(currentContent.Boundary);
				}
				// A part without its own boundary ends at the innermost enclosing one, so MimePart
				// can detect its end.
				if (currentContent.Boundary==String.Empty||currentContent.Boundary==null) {
					currentContent.Boundary=(String)boundaries.Peek();
				}
				if(Regex.Match(currentContent.Type,@"text/",RegexOptions.IgnoreCase).Success){
					// Text section found
					// Decode text into outfile
					MimePart mp=new MimePart(currentContent,inStream);
					String buff=null;
					while((buff=mp.ReadLine())!=null){
						outStream.Write(buff);
					}
					outStream.WriteLine("");
					// if boundary ended mark it
					if(mp.BoundaryEnd){
						// The text part ended at the closing delimiter of its multipart level, so
						// that level is left.
						boundaries.Pop();
					}
				}
			}
			
			Close();
		}
		#pragma warning restore 168
		public void Close(){
			inStream.Close();
			outStream.Close();
		}
		private bool AnalyzeMimeHeader(){
			// Parenthesised comments are removed first, so "1.0 (generated)" still matches.
			String mimeVer=(String)headers["MIME-Version"];
			if(mimeVer==null)return false;
			mimeVer=commentsFilter.Replace(mimeVer,"");
			return Regex.Match(mimeVer,@"1\.0").Success;
		}
		private void WriteHeaders(){
			foreach(String key in headers.Keys){
				if(acceptableHeaders.Match(key).Success){
					outStream.WriteLine(key+": "+headers[key]);
				}
			}
		}
		private void ReadHeaders(){
			String[] buff=null;
			while((buff=inStream.ReadHeader())!=null){
				if(buff.Length<2)continue;
				// A repeated header name is joined into one value, e.g. two "Received" lines
				// become "x y".
				if(!headers.ContainsKey(buff[0])){
					headers.Add(buff[0],buff[1].Trim());
				}else{
					String temp=(String)headers[buff[0]];
					headers.Remove(buff[0]);
					headers.Add(buff[0],temp+ " " + buff[1].Trim());
				}
			}
		}
		/// <summary>
		/// Empty has all three fields null; == and != compare the fields as strings. The
		/// constructor's loop ends when GetNextContentType returns a value equal to Empty.
		/// </summary>
		public struct ContentType {
			public static ContentType Empty{ get { return new ContentType(); } }
			public String Type;
			public String Boundary;
			public String Encoding;
			
			public static bool operator == (ContentType a, ContentType b) {
				return a.Boundary==b.Boundary&&a.Encoding==b.Encoding&&a.Type==b.Type;
			}
			public static bool operator != (ContentType a, ContentType b) {
				return a.Boundary!=b.Boundary||a.Encoding!=b.Encoding||a.Type!=b.Type;
			}
			public override bool Equals (Object o) {
				if(o==null||typeof(ContentType)!=o.GetType()){
					return false;
				}
				ContentType c=(ContentType)o;
				return c.Boundary==Boundary&&c.Encoding==Encoding&&c.Type==Type;
			}
			public override int GetHashCode() {
				return Boundary==null?0:Boundary.GetHashCode();
			}
			public override String ToString() {
				return "{Type: "+Type+"} {Boundary: "+Boundary+"} {Encoding: "+Encoding+"}";
			}
		}
		/// <summary>
		/// For 'multipart/mixed; boundary="abc"; x=1' this gives Type "multipart/mixed" and
		/// Boundary "abc". A non-multipart or missing Content-Type gives Empty.
		/// </summary>
		private ContentType GetMainContentType(){
			ContentType result=ContentType.Empty;
			if(headers.ContainsKey("Content-Type")){
				String buff=(String)headers["Content-Type"];
				String type=(Regex.Split(buff,@";"))[0].Replace("\"","");
				if (Regex.Match(type, @"multipart/", RegexOptions.IgnoreCase|RegexOptions.Multiline).Success) {
					String[] contentType=Regex.Split(buff,@"boundary=",RegexOptions.IgnoreCase|RegexOptions.Multiline);
					
					int index=contentType[1].IndexOf(";");
					if(index>0){
						buff=contentType[1].Substring(0,index);
					}else{
						buff=contentType[1];
					}
					buff=buff.Replace("\"","");
					result.Boundary=buff;
					result.Encoding="";
					result.Type=type;
				}
			}
			
			return result;
		}
		/// <summary>
		/// Reads body lines until a Content-Type line, then reads the following part header lines
		/// up to a blank line, collecting Content-Transfer-Encoding. If input ends before any
		/// Content-Type is found, it returns Empty. The part body is left unread for MimePart.
		/// </summary>
		private ContentType GetNextContentType(){
			bool typeFound=false;
			ContentType buff=new ContentType();
			String line=null;
			while((line=inStream.ReadBodyLine())!=null){
				// A closing delimiter passed over here, after a part that is not text, ends its
				// nested multipart level as it does at the end of a text part.
				if(boundaries.Count>1&&line.StartsWith("--"+(String)boundaries.Peek()+"--")){
					boundaries.Pop();
				}
				// While in content type section
				if(Regex.Match(line, @"^Content-Type", RegexOptions.IgnoreCase).Success){
					typeFound=true;
					String[] s=Regex.Split(line, @":");
					if (s.Length<2) {
						return ContentType.Empty;
					}
					// Parameters stay in Type with semicolons removed, e.g. "text/plain
					// charset=x"; later checks only look for "text/" or "multipart/" in it.
					buff.Type=s[1].Trim().Replace(";","");
					if (Regex.Match(buff.Type, @"multipart/", RegexOptions.IgnoreCase).Success){
						String next=inStream.PeekLine();
						if(next==null)break;
						if(next.Length>1){
							if(next[0]==' '||next[0]=='\t'){
								// A nested boundary is read from the Content-Type line or from
								// the folded line directly after it.
								line+=inStream.ReadBodyLine();
							}
						}
						String[] parts=Regex.Split(line,@"boundary=",RegexOptions.IgnoreCase);
						if(parts.Length>1)buff.Boundary=parts[1].Split(';')[0].Replace("\"","").Trim();
					}
				}else if(typeFound){ // If not in content type, and type found break
					// The blank line ends the part headers, so the next read is the first body
					// line.
					if(line.Trim()=="")break;
					if(Regex.Match(line, @"^Content-Transfer-Encoding", RegexOptions.IgnoreCase).Success){
						String[] s=Regex.Split(line, ":");
						if (s.Length<2) {
							return ContentType.Empty;
						}
						buff.Encoding=s[1].Trim();
					}
				}
			}
			return buff;
		}
		public class MimePart{
			ContentType cType;
			MailStreamReader inStream;
			bool quotedPrintable;
			bool boundaryEnd;
			
			public MimePart(ContentType cType,MailStreamReader inStream){
				this.cType=cType;
				this.inStream=inStream;
				// Encoding is null when the part has no Content-Transfer-Encoding line.
				if (cType.Encoding!=null&&Regex.Match(cType.Encoding, "quoted-printable", RegexOptions.IgnoreCase).Success) {
					quotedPrintable=true;
				}
			}
			public String ReadLine(){
				String line=inStream.ReadBodyLine();
				if(line==null)return null;
				// Both a separator line "--b" and a closing delimiter "--b--" end the part; only
				// the closing form sets BoundaryEnd.
				if(Regex.Match(line,"^--"+Regex.Escape(cType.Boundary??"")).Success){
					if(Regex.Match(line,@"--\r\n$").Success){
						boundaryEnd=true;
					}
					return null;
				}
				if(quotedPrintable)return DecodeQuotedPrintable(line);
				return line;
			}
			private String DecodeQuotedPrintable(String s){
				// A trailing "=" soft line break is removed, so the next output line continues
				// this one.
				s=Regex.Replace(s,"=\r\n$","");
				// Only uppercase hex digits are matched, e.g. "=E9" but not "=e9"; each match is
				// replaced everywhere in the line.
				Match m=Regex.Match(s,@"=[\dA-F]{2,2}");
				for(;m.Success;m=m.NextMatch()){
					s=Regex.Replace(s,m.Value,DecodeQuotedCharacter(m.Value));
				}
				return s;
			}
			#pragma warning disable 168
			/// <summary>
			/// The byte value becomes the char with the same code, e.g. "=41" becomes "A".
			/// </summary>
			private String DecodeQuotedCharacter(String s){
				s=s.Substring(1);
				byte b;
				try{
					b=Byte.Parse(s,System.Globalization.NumberStyles.HexNumber);
				}catch(FormatException e){
					b=0x20;
				}
				return ((char)b).ToString();
			}
			#pragma warning restore 168
			public ContentType ContentType{ get{ return cType; } }
			public bool BoundaryEnd{ get{ return boundaryEnd; } }
		}
	}
}
