/*
 * Declares a logging contract with a message writer and a dump operation.
 */
namespace Evnetra.PKI.Signer.Support
{
  public interface ILog
  {
    void Write(string message);
    void Dump();
  }

}
