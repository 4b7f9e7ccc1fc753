// STAND-IN for the AI vendor's images endpoint that part 002's OpenAI module calls:
// POST {server endpoint}images/generations {"model","prompt",...} with "Authorization: Bearer …" answers
// {"created","data":[{"b64_json"}]} holding a 16×16 PNG whose colours are computed from the prompt's SHA-256;
// 401 without a bearer token, 400 for an empty prompt.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace StandIns
{
    /// <summary>
    /// Serves only paths ending in /images/generations. It reads the prompt from the JSON body and
    /// answers with one base64 16×16 PNG whose 4×4-pixel cells take their colours from the prompt's
    /// SHA-256, so the same prompt always gives the same image. The real endpoint generates a
    /// picture instead. Any non-empty Bearer token passes here, where the real service checks the
    /// key.
    /// </summary>
    public static class VendorImagesStandIn
    {
        private const int Size = 16;

        public static async Task HandleAsync(HttpListenerContext context)
        {
            if (!context.Request.Url.AbsolutePath.EndsWith("/images/generations"))
            {
                context.Response.StatusCode = 404;
                return;
            }

            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = await reader.ReadToEndAsync().ConfigureAwait(false);
            var prompt = JsonDocument.Parse(body).RootElement.TryGetProperty("prompt", out var p) ? p.GetString() : null;
            Console.WriteLine($"Vendor images: POST {context.Request.Url.AbsolutePath} prompt '{prompt}'");

            var authorization = context.Request.Headers["Authorization"] ?? "";
            string error = !authorization.StartsWith("Bearer ") || authorization.Trim() == "Bearer" ? "No API key was given."
                : string.IsNullOrWhiteSpace(prompt) ? "The prompt is empty." : null;
            if (error != null)
            {
                context.Response.StatusCode = error.StartsWith("No API key") ? 401 : 400;
                await AgentHostStandIn.WriteAsync(context, "application/json", JsonSerializer.Serialize(new { error = new { message = error } })).ConfigureAwait(false);
                return;
            }

            var answer = new
            {
                created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                data = new[] { new { b64_json = Convert.ToBase64String(Png(prompt)) } }
            };
            await AgentHostStandIn.WriteAsync(context, "application/json", JsonSerializer.Serialize(answer)).ConfigureAwait(false);
        }

        /// <summary>A 16×16 RGB PNG of 4×4 cells, each cell's colour taken from the prompt's hash.</summary>
        private static byte[] Png(string prompt)
        {
            byte[] hash;
            using (var sha = SHA256.Create())
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(prompt));

            var pixels = new MemoryStream();
            for (var y = 0; y < Size; y++)
            {
                pixels.WriteByte(0); // filter: none
                for (var x = 0; x < Size; x++)
                {
                    // Pixel (5,9) lies in cell 2*4+1=9 and takes hash bytes 18, 19 and 25.
                    var cell = (y / 4) * 4 + x / 4;
                    pixels.Write(new[] { hash[cell * 2 % 32], hash[(cell * 2 + 1) % 32], hash[(cell + 16) % 32] }, 0, 3);
                }
            }

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            WriteBigEndian(header, Size);
            WriteBigEndian(header, Size);
            header.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5); // 8 bits, RGB, deflate, no filter, no interlace
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", Zlib(pixels.ToArray()));
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte[] Zlib(byte[] data)
        {
            var output = new MemoryStream();
            output.WriteByte(0x78);
            output.WriteByte(0x01);
            using (var deflate = new DeflateStream(output, CompressionLevel.Optimal, true))
                deflate.Write(data, 0, data.Length);

            uint a = 1, b = 0;
            foreach (var d in data)
            {
                a = (a + d) % 65521;
                b = (b + a) % 65521;
            }
            WriteBigEndian(output, (int)((b << 16) | a));
            return output.ToArray();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var typed = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(typed, 0);
            data.CopyTo(typed, 4);

            uint crc = 0xFFFFFFFF;
            foreach (var t in typed)
            {
                crc ^= t;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }

            WriteBigEndian(png, data.Length);
            png.Write(typed, 0, typed.Length);
            WriteBigEndian(png, (int)~crc);
        }

        private static void WriteBigEndian(Stream stream, int value) =>
            stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
    }
}
