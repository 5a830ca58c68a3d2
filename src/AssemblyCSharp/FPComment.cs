/*
 * A user's comment on a map object. One constructor builds a new comment locally, stamped with
 * local time and without an Id. The other reads a stored Parse object, taking the Id and posting
 * time from the object's own metadata.
 */
using System;
using Parse;

namespace AssemblyCSharp
{
public class FPComment
{
    public FPComment(FPUser user, string comment, MapObjectType objectType, string objectId)
    {
        UserId = user.Id;
        UserDisplayName = user.DisplayName;
        ObjectType = objectType;
        ObjectId = objectId;
        Comment = comment;
        DatePosted = DateTime.Now;
    }

    public FPComment(ParseObject parseCommentObject)
    {
        Id = parseCommentObject.ObjectId;
        // Get throws when a key is missing, unlike the TryGetValue calls used elsewhere.
        UserId = parseCommentObject.Get<ParseUser>("User").ObjectId;
        UserDisplayName = parseCommentObject.Get<string>("DisplayName");
        var objectType = parseCommentObject.Get<string>("ObjectType");
        // Enum.Parse throws if the stored type name is not a MapObjectType member.
        ObjectType = (MapObjectType)Enum.Parse(typeof(MapObjectType), objectType);
        Comment = parseCommentObject.Get<string>("Comment");
        ObjectId = parseCommentObject.Get<string>("ObjectId");
        // The cast throws when CreatedAt has no value.
        DatePosted = (DateTime)parseCommentObject.CreatedAt;

    }

    #region Properties

    public string Id { get; set; }

    public string UserId { get; set; }

    public string UserDisplayName { get; set; }

    public MapObjectType ObjectType { get; set; }

    public string ObjectId { get; set; }

    public string Comment { get; set; }
    
    public DateTime DatePosted { get; set; }
    
    #endregion
}
}
