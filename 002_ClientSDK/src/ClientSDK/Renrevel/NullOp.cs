/*
 * An async operation that is already finished: Done is always true.
 */
namespace ClientSDK.Renrevel {
  public class NullOp : IAsyncOp {
    #region IAsyncOp implementation
    public bool Done {
      get {
        return true;
      }
    } 
    #endregion
  }
}
