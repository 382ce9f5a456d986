/*
 * A byte codec contract with Code and Decode, and a storage contract to begin, then commit or roll
 * back.
 */
namespace Tornevio.Storage
{
    public interface IDataCodec
    {
        byte[] Code(byte[] bytes);
        byte[] Decode(byte[] bytes);
    }

    public interface ITransactionalDataStorage
    {
        void BeginTransaction();
        void Commit();
        void Rollback();
    }
}
