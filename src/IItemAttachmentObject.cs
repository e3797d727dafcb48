/// <summary>
/// A component of an item model that is told which item it shows once BasicItem has attached the model.
/// </summary>
public interface IItemAttachmentObject
{
    void Attached(BasicItem item);
}
