// Stands in for MsgPack's ObjectPacker (msgpack-cli for Unity), over the MessagePack package:
// objects are maps of their public member names (contractless), so the game's packet classes
// round-trip without attributes. Unpack gives null (the type's default) for bytes that do not fit.
using System;
using MessagePack;
using MessagePack.Resolvers;

namespace MsgPack
{
	public class ObjectPacker
	{
		static readonly MessagePackSerializerOptions Options = ContractlessStandardResolver.Options;

		public T Unpack<T>(byte[] buf)
		{
			try { return MessagePackSerializer.Deserialize<T>(buf, Options); }
			catch (MessagePackSerializationException) { return default(T); }
		}
	}
}
