namespace VeltaDex.Printing
{
    // Named by a using directive in StitchingImageLineSource.cs; no type lives here.
}
