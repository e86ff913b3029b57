/// <summary>
/// Callback signature for an option change, giving the sender and the property's name.
/// </summary>
public delegate void SROptionsPropertyChanged(object sender, string propertyName);
