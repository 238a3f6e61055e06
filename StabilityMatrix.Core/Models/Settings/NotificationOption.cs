/*
 * Ways a notification can be shown. The converter attribute makes JSON store each choice by its
 * name rather than its number, and each choice carries a display name and a description.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace StabilityMatrix.Core.Models.Settings;

/// <summary>
/// How a notification is shown.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<NotificationOption>))]
public enum NotificationOption
{
    [Display(Name = "Toast", Description = "Pops up in the window and is listed on the Progress page")]
    AppToast,

    [Display(Name = "In the app", Description = "Only listed on the Progress page")]
    AppList,

    [Display(Name = "None", Description = "Not shown")]
    None,
}
