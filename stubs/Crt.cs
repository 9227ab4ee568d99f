// Stand-in for the native C runtime: a heap below 2 GB (the module keeps addresses in int
// fields), pointer encoding, _cexit and the unwind helper.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal partial class Module1
{
	[DllImport("libc")] static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

	const int ArenaSize = 64 << 20;
	static int arenaNext, arenaEnd;
	static readonly List<int> freeBlocks = new List<int>();
	static readonly nint cookie = new Random().Next(1, int.MaxValue);

	// operator new: zeroed blocks with an 8-byte size header; freed blocks are reused first-fit.
	internal static unsafe void* @new(uint size)
	{
		if (arenaEnd == 0)
		{
			long arena = (long)mmap((IntPtr)0x10000000, (UIntPtr)ArenaSize, 3, 0x4022, -1, IntPtr.Zero);
			if (arena <= 0 || arena + ArenaSize > 0x7fffffff) throw new OutOfMemoryException("no heap below 2 GB");
			arenaNext = (int)arena;
			arenaEnd = (int)arena + ArenaSize;
		}
		size = (size + 7) & ~7u;
		int block = freeBlocks.Find(b => *(uint*)(b - 8) >= size);
		if (block != 0) freeBlocks.Remove(block);
		else
		{
			if (arenaEnd - arenaNext < size + 8) AfxThrowMemoryException();
			*(uint*)arenaNext = size;
			block = arenaNext + 8;
			arenaNext = block + (int)size;
		}
		for (long* q = (long*)block; q < (long*)(block + *(uint*)(block - 8)); q++) *q = 0;
		return (void*)block;
	}

	internal static unsafe void delete(void* p)
	{
		if (p != null) freeBlocks.Add((int)p);
	}

	internal static unsafe void* _encode_pointer(void* p) => (void*)((nint)p ^ (nint)cookie);
	internal static unsafe void* _decode_pointer(void* p) => _encode_pointer(p);

	internal static void _cexit() => Console.Out.Flush();

	internal static unsafe void ___CxxCallUnwindDelDtor(delegate*<void*, void> dtor, void* p) => dtor(p);
}
