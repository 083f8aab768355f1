/*
 * Banner position and size enums numbered from 1, so no member has the default value 0.
 */
using UnityEngine;

public enum IronSourceBannerPosition {
    TOP = 1,
    BOTTOM = 2
}

public enum IronSourceBannerSize {
    BANNER = 1,
    LARGE_BANNER = 2,
    RECTANGLE_BANNER = 3,
    TABLET_BANNER = 4
}
