/// <summary>
/// Three-part version number. The string constructor takes the first three ints from
/// Helper.ParseStringToIntArray with '.', IncrementBuild returns a copy with build + 1, and
/// ToString pads build to four digits, so 1.2.7 prints "1.2.0007".
/// </summary>
public struct BuildVersion
{
    public int majorVersion;
    public int minorVersion;
    public int build;

    public BuildVersion (int majorVersion, int minorVersion, int build)
    {
        this.majorVersion = majorVersion;
        this.minorVersion = minorVersion;
        this.build = build;
    }

    public BuildVersion (string versionString)
    {
        int[] numbers = Helper.ParseStringToIntArray(versionString, '.');
        majorVersion = numbers[0];
        minorVersion = numbers[1];
        build = numbers[2];
    }

	public BuildVersion IncrementBuild ()
	{
		return new BuildVersion(this.majorVersion, this.minorVersion, this.build + 1);
	}

    public override string ToString()
    {
        return string.Format("{0}.{1}.{2:0000}", majorVersion, minorVersion, build);
    }
}
