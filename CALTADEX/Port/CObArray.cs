namespace CALTADEX.Port;

/// <summary>
/// Common base of the MFC-style containers CArray and CList.
/// </summary>
public class CObArray<T>
{
}
