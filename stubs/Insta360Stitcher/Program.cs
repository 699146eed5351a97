// Stand-in for the external panorama stitcher Insta360Stitcher.exe (written from its caller,
// 010 CopyImagesTask). Command line:
//   -inputs <image> -output <jpg> -output_size <width>x<height>
// It does not stitch: it decodes the input image and writes it, scaled to the requested size, as a
// JPEG. Success leaves standard error empty (exit code 0); any failure writes its message there
// (exit code 1), which the caller treats as an error.
using SkiaSharp;

string? input = null, output = null, size = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "-inputs": input = args[i + 1]; break;
        case "-output": output = args[i + 1]; break;
        case "-output_size": size = args[i + 1]; break;
    }
}

var parts = size?.Split('x');
if (input is null || output is null || parts is not { Length: 2 } ||
    !int.TryParse(parts[0], out var width) || !int.TryParse(parts[1], out var height) || width <= 0 || height <= 0)
{
    Console.Error.WriteLine("usage: Insta360Stitcher -inputs <image> -output <jpg> -output_size <width>x<height>");
    return 1;
}

try
{
    using var source = SKBitmap.Decode(input) ?? throw new InvalidDataException($"cannot decode {input}");
    using var scaled = source.Resize(new SKImageInfo(width, height), SKFilterQuality.High)
                       ?? throw new InvalidDataException($"cannot scale {input}");
    using var image = SKImage.FromBitmap(scaled);
    using var data = image.Encode(SKEncodedImageFormat.Jpeg, 90);
    using var stream = File.Create(output);
    data.SaveTo(stream);
    return 0;
}
catch (Exception e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}
