/*
 * Runs ffmpeg once per call with errors-only logging, feeding the input on stdin and returning
 * stdout as bytes; a nonzero exit code throws with the stderr text.
 */
using System.Diagnostics;

namespace Voice.Domain.Services;

internal static class Ffmpeg
{
    public static byte[] Run(string arguments, byte[] input)
    {
        using var process = Process.Start(new ProcessStartInfo("ffmpeg", "-v error " + arguments)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        using var output = new MemoryStream();
        // Both output pipes are drained before stdin is written, so ffmpeg cannot stall on a full
        // output pipe while the write is still going on.
        var reading = process.StandardOutput.BaseStream.CopyToAsync(output);
        var errors = process.StandardError.ReadToEndAsync();
        try
        {
            process.StandardInput.BaseStream.Write(input);
            process.StandardInput.Close();
        }
        catch (IOException)
        {
        }

        reading.Wait();
        process.WaitForExit();
        if (process.ExitCode != 0)
        {
            throw new InvalidOperationException("ffmpeg: " + errors.Result);
        }

        return output.ToArray();
    }
}
