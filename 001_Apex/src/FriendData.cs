/*
 * Holds a friend's id, name and picture, plus an extra JSON payload that is stored under the JSON
 * name "data" and read back as any class type, or as null when empty.
 */
using JsonFx.Json;
using ClientSDK.Utils;

public class FriendData {

	public string Uid;
	public string Name;
	public string Picture;

	[JsonName("data")]
	protected string _data;

	public T GetData<T>() where T : class{
		if (!string.IsNullOrEmpty(_data))
			return Json.GetObjectFromJson<T>(_data);
		else
			return null;
	}

	public void SetData<T>(T data) where T : class {
		_data = Json.GetJsonString(data, false, true);
	}

}
