using System.Runtime;
using System.Runtime.InteropServices;

// Token: 0x0200044E RID: 1102
public class GcCustomBehavior
{
	// Token: 0x06001D1C RID: 7452
	[DllImport("__Internal", EntryPoint = "GC_disable")]
	public static extern void GC_disable();

	// Token: 0x06001D1D RID: 7453
	[DllImport("__Internal", EntryPoint = "GC_enable")]
	public static extern void GC_enable();

	// Token: 0x06001D1E RID: 7454 RVA: 0x000D2694 File Offset: 0x000D0894
	public static void EnableGC()
	{
		// The latency switch is wrapped so an unsupported runtime or a missing settings singleton
		// cannot throw to callers.
		try
		{
			if (GlobalGameParam.singleton.noGCCollect)
			{
				// Interactive restores normal collection after a LowLatency stretch set by
				// DisableGC.
				GCSettings.LatencyMode = GCLatencyMode.Interactive;
			}
		}
		catch
		{
		}
	}

	// Token: 0x06001D1F RID: 7455 RVA: 0x000D26D0 File Offset: 0x000D08D0
	public static void DisableGC()
	{
		try
		{
			if (GlobalGameParam.singleton.noGCCollect)
			{
				GCSettings.LatencyMode = GCLatencyMode.LowLatency;
			}
		}
		catch
		{
		}
	}
}
