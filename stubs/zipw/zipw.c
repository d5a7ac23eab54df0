/* Stand-in for the native plug-in zipw that src/LZip/LZip.cs calls: compresses and decompresses
   whole buffers with zlib. Buffers it returns are freed with releaseBuffer. */
#include <stdlib.h>
#include <zlib.h>

void releaseBuffer(unsigned char *buffer)
{
    free(buffer);
}

unsigned char *zipCompressBuffer(const unsigned char *source, int sourceLen, int levelOfCompression, int *v)
{
    uLongf outLen = compressBound((uLong)sourceLen);
    unsigned char *out = malloc(outLen);
    *v = 0;
    if (out == NULL)
        return NULL;
    if (levelOfCompression > 9)
        levelOfCompression = 9;
    if (compress2(out, &outLen, source, (uLong)sourceLen, levelOfCompression) != Z_OK)
    {
        free(out);
        return NULL;
    }
    *v = (int)outLen;
    return out;
}

unsigned char *zipDecompressBuffer(const unsigned char *source, int sourceLen, int *v)
{
    z_stream strm = {0};
    size_t cap = (size_t)sourceLen * 4 + 64;
    unsigned char *out = malloc(cap);
    int ret = Z_OK;
    *v = 0;
    if (out == NULL || inflateInit(&strm) != Z_OK)
    {
        free(out);
        return NULL;
    }
    strm.next_in = (unsigned char *)source;
    strm.avail_in = (uInt)sourceLen;
    while (ret == Z_OK)
    {
        if (strm.total_out == cap)
        {
            unsigned char *grown = realloc(out, cap * 2);
            if (grown == NULL)
                break;
            out = grown;
            cap *= 2;
        }
        strm.next_out = out + strm.total_out;
        strm.avail_out = (uInt)(cap - strm.total_out);
        ret = inflate(&strm, Z_NO_FLUSH);
    }
    inflateEnd(&strm);
    if (ret != Z_STREAM_END)
    {
        free(out);
        return NULL;
    }
    *v = (int)strm.total_out;
    return out;
}
