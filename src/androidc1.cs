/// <summary>
/// The Android integrity check that Start runs on Android only. The project holds no expected
/// signature to compare the package with, so it can never verify and always refuses.
/// </summary>
public static class androidc1
{
    public static bool IsCorrect ()
    {
        return false;
    }
}
