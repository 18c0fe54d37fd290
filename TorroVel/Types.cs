/*
 * Shared enums: document download status, background kind, target device and OS, placemark
 * geometry and analytics actions. Values are implicit, so each enum starts at zero and follows
 * declaration order.
 */
using System;
using Newtonsoft.Json.Linq;
using System.ComponentModel;

namespace TorroVel
{
    /// <summary>
    /// The first three values are the only ones GetDownloadStato returns. Download, being zero, is
    /// also the default of an unset field.
    /// </summary>
    public enum DownloadStato
    {
        Download, NoUpdate, Update, Downloading, Expired, Buy
    }

    public enum SfondoType
    {
        PDF, IMG
    }

    /// <summary>
    /// All is first, so it is the zero default.
    /// </summary>
    public enum DocumentDevice
    {
        All, Tablet, Phone
    }

    /// <summary>
    /// As with DocumentDevice, All is the zero default.
    /// </summary>
    public enum DocumentOS
    {
        All, Ios, Android
    }

    public enum PlacemarkType
    {
        Point, Polyline, Polygon
    }

    // ATTENZIONE riempire tutti i valori
    public enum AnalyticsEventAction
    {
        /// <summary>
        /// Each Description holds the readable label for its action, which System.ComponentModel
        /// readers return instead of the member name. Adding a member in the middle shifts the
        /// number of every later one, so stored numeric values would change meaning.
        /// </summary>
        [Description("App Start")]
        AppStart,
        [Description("Video Play")]
        VideoPlay,
        [Description("Video Stop")]
        VideoStop,
        [Description("Video Pause")]
        VideoPause,
        [Description("Video Fullscreen")]
        VideoFullscreen,
        [Description("Audio Play")]
        AudioPlay,
        [Description("Audio Stop")]
        AudioStop,
        [Description("Audio Pause")]
        AudioPause,
        [Description("Multistato Play")]
        MultistatoPlay,
        [Description("Multistato Stop")]
        MultistatoStop,
        [Description("Multistato Next")]
        MultistatoNext,
        [Description("Multistato Prev")]
        MultistatoPrev,
        [Description("Multistato State")]
        MultistatoState,
        [Description("Multistato Zoom")]
        MultistatoZoom,
        [Description("PopUp Open")]
        PopupOpen,
        [Description("PopUp Close")]
        PopupClose,
        [Description("Tendina Open")]
        TendinaOpen,
        [Description("Tendina Close")]
        TendinaClose,
        [Description("Page Next")]
        PageNext,
        [Description("Page Prev")]
        PagePrev,
        [Description("Page Back")]
        PageBack,
        [Description("Page First")]
        PageFirst,
        [Description("Page Last")]
        PageLast,
        [Description("Page")]
        Page,
        [Description("App Nav")]
        AppNav,
        [Description("Image Zoom")]
        ImageZoom,
        [Description("Resource Open")]
        ResourceOpen,
        [Description("Browser Open")]
        BrowserOpen,
        [Description("Map Open")]
        MapOpen,
        [Description("Pub Open")]
        PubOpen,
        [Description("Pub Close")]
        PubClose,
        [Description("Doc Open")]
        DocOpen,
        [Description("System Action")]
        SystemAction,
        [Description("Cart Add")]
        CartAdd,
        [Description("Social Share")]
        SocialShare,
        [Description("Nota Open")]
        NotaOpen,
        [Description("Slider Play")]
        SliderPlay,
        [Description("Slider Stop")]
        SliderStop,
        [Description("Slider Next")]
        SliderNext,
        [Description("Slider Prev")]
        SliderPrev,
        /// <summary>
        /// This member's label reads "Slider State" although its name is SliderSlide; lookups by
        /// name and by label give different text.
        /// </summary>
        [Description("Slider State")]
        SliderSlide,
    }
}
