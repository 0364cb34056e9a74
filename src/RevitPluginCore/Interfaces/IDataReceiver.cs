/*
 * Contract for passing an untyped object of data to a receiver.
 */
namespace RevitPluginCore.Interfaces
{
    internal interface IDataReceiver
    {
        void ReceiveData(object data);
    }
}
