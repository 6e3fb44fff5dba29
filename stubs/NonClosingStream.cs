// Stand-in for the maker's framework (NetworkLayer.Utilitaires): a stream that writes through
// to the one it wraps and leaves it open when disposed.
using System.IO;

namespace NetworkLayer.Utilitaires
{
    public class NonClosingStream : Stream
    {
        private readonly Stream flux;

        public NonClosingStream(Stream flux)
        {
            this.flux = flux;
        }

        public override bool CanRead => flux.CanRead;
        public override bool CanSeek => flux.CanSeek;
        public override bool CanWrite => flux.CanWrite;
        public override long Length => flux.Length;

        public override long Position
        {
            get => flux.Position;
            set => flux.Position = value;
        }

        public override void Flush() => flux.Flush();
        public override int Read(byte[] buffer, int offset, int count) => flux.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => flux.Seek(offset, origin);
        public override void SetLength(long value) => flux.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => flux.Write(buffer, offset, count);
    }
}
