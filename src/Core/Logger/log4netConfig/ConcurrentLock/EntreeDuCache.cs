namespace CyteNor.Core.Logger.log4netConfig.ConcurrentLock
{
    /// <summary>
    /// Une écriture en attente dans <see cref="ConcurrentStream{T}"/>. Les octets écrits sont copiés,
    /// car l'écrivain réutilise son tampon après l'appel : Buffer ne contient qu'eux, à partir de
    /// l'offset 0.
    /// </summary>
    public class EntreeDuCache
    {
        public byte[] Buffer { get; private set; }

        public int Offset { get; private set; }

        public int Count { get; private set; }

        public EntreeDuCache(byte[] buffer, int offset, int count)
        {
            Buffer = new byte[count];
            System.Buffer.BlockCopy(buffer, offset, Buffer, 0, count);
            Offset = 0;
            Count = count;
        }
    }
}
