using System;

public class ServerInfo
{
	public TimeSpan offset;

	public DateTime ServerNow
	{
		get { return DateTime.Now + offset; }
	}

	public void SetServerTime(DateTime serverNow)
	{
		offset = serverNow - DateTime.Now;
	}

	// Seconds from now until time; negative once it has passed.
	public float CalcPeriod(DateTime time)
	{
		return (float)(time - ServerNow).TotalSeconds;
	}
}
