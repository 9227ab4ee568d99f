// Stand-in for the camera and its P2P SDK: one camera whose recorded events, status changes and
// frames come from typed lines.
using System;
using System.Collections.Generic;

internal partial class Module1
{
	internal const string CameraUid = "CAMERA-1";

	internal sealed class Session { internal int Obj, Param; internal bool Open = true, Video, Audio; internal nint OnVideo, OnStatus; }

	internal static readonly List<Session> sessions = new List<Session> { null };
	static readonly List<(DateTime Time, string Type, int Seconds)> events = new List<(DateTime, string, int)>();

	// Registers the callbacks; the session object holds the UID.
	internal static unsafe int apiConnect2(string uid, delegate*<sbyte*, int, void*, int, uint, void*, void> onVideo, delegate*<int, int, void*, uint, void*, void> onStatus, void* param)
	{
		char* obj = (char*)@new((uint)(uid.Length + 1) * 2);
		for (int i = 0; i < uid.Length; i++) obj[i] = uid[i];
		sessions.Add(new Session { Obj = (int)obj, Param = (int)param, OnVideo = (nint)onVideo, OnStatus = (nint)onStatus });
		return sessions.Count - 1;
	}

	internal static unsafe char* apiGetUID(void* pObj) => (char*)pObj;

	internal static int apiStartVideo(int session) => Set(session, s => s.Video = true);
	internal static int apiStartAudio(int session) => Set(session, s => s.Audio = true);
	internal static int apiStopVideo(int session) => Set(session, s => s.Video = false);
	internal static int apiStopAudio(int session) => Set(session, s => s.Audio = false);
	internal static int apiDisconnect2(int session) => Set(session, s => s.Open = s.Video = s.Audio = false);

	static int Set(int session, Action<Session> change)
	{
		change(sessions[session]);
		return 0;
	}

	internal static unsafe int apiListEvent(DateTime from, DateTime to, string type, delegate*<DateTime, string, int, void*, void> onEvent, void* param)
	{
		foreach (var e in events.ToArray())
		{
			if (e.Time >= from && e.Time <= to && (type == "all" || type == e.Type)) onEvent(e.Time, e.Type, e.Seconds, param);
		}
		return 0;
	}

	internal static unsafe bool CameraCommand(string[] a)
	{
		switch (a[0])
		{
			case "event":
				events.Add((DateTime.Parse(a[1]), a[2], int.Parse(a[3])));
				return true;
			case "status":
				for (int i = 1; i < sessions.Count; i++)
				{
					Session s = sessions[i];
					if (s.Open) ((delegate*<int, int, void*, uint, void*, void>)s.OnStatus)(0, int.Parse(a[1]), (void*)s.Obj, (uint)i, (void*)s.Param);
				}
				return true;
			case "frame":
				int size = int.Parse(a[3]);
				ushort codec = ushort.Parse(a[1]);
				byte* info = (byte*)@new(16), data = (byte*)@new((uint)size);
				*(ushort*)info = codec;
				*(int*)(info + 12) = int.Parse(a[2]);
				for (int i = 1; i < sessions.Count; i++)
				{
					Session s = sessions[i];
					if (codec >= 76 && codec <= 79 ? s.Video : s.Audio) ((delegate*<sbyte*, int, void*, int, uint, void*, void>)s.OnVideo)((sbyte*)data, size, info, 16, (uint)i, (void*)s.Param);
				}
				delete(info);
				delete(data);
				return true;
		}
		return false;
	}
}
