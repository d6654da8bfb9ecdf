/*
 * A read-only, seekable Stream over a string, used as the definition cursor. Only ReadByte,
 * Position and Length work. ReadByte returns each char's UTF-16 code and advances, or returns -1
 * without advancing once Position reaches Length. The other members throw NotSupportedException.
 */
using System;
using System.IO;

namespace EBNF_Parser
{
    public class StringStream: Stream
    {
        private string _str;
        private long _pos;

        public StringStream(string str)
        {
            String = str;
        }

        public string String
        {
            get
            {
                return _str;
            }
            set
            {
                _str = value;
                // Assigning a new string restarts reading at its first character.
                Position = 0;
            }
        }

        public override bool CanRead => true;

		public override bool CanSeek => true;

		public override bool CanWrite => false;

		public override void Flush()
        {
            throw new NotSupportedException();
        }

        public override long Length
        {
            get { return String.Length; }
        }

        public override long Position
        {
            get{return _pos;}
            // Not validated; a position at or past the end just makes ReadByte return -1.
            set{_pos = value;}
        }

        /// <summary>
        /// Overridden because the base ReadByte goes through Read, which throws here.
        /// </summary>
        public override int ReadByte()
        {
            return (Position < Length ? String[(int)Position++] : -1);
        }

		public override int Read(byte[] buffer, int offset, int count)
		{
            throw new NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
            throw new NotSupportedException();
		}

		public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

		public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
	}
}
