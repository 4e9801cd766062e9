/// <summary>
/// A view that takes TInputData when it is configured and gives back TOutputData when it closes.
/// Subclasses set _result from their buttons before calling Close.
/// </summary>
public abstract class BaseView<TInputData, TOutputData> : BaseViewAbstract {

    protected TInputData _data;
    protected TOutputData _result;

    public virtual void Configure(TInputData data) {
        _data = data;
    }

    public override object GetResult() {
        return _result;
    }
}
