/*
 * Integer codes for message kinds, with zero reserved as invalid.
 */
namespace HA.Messages
{
	enum MessageType: int
	{
		Invalid = 0,
		ImAlive = 1,
	}
}
