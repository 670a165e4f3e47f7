// Enums of the map, collection, buttons and social screens.

public enum MENULOADTYPE { MAIN_MENU, MAIN_LEVEL, SUB_LEVEL, LOAD_GAME_PREVIEW, LOAD_SCENE }

public enum LEVEL_TYPE { LEVEL_MAIN, LEVEL_SUB }

public enum BG_LAYER { NONE, LAYER1, LAYER2, LAYER3 }

public enum BUTTON_ANIMATION_TYPE
{
    NONE, ZOOM_IN, ZOOM_OUT, HORIZONTAL_LEFT, HORIZONTAL_RIGHT, VERTICAL_TOP, VERTICAL_BOTTOM, ROTATE_LEFT, ROTATE_RIGHT
}

// The collection filters are kept in PlayerPrefs as ints, 0 by default.
public enum TOGGLETYPE { NONE, ALL, RARITY, EVOLVE, HP, ATK }

public enum ORDERTYPE { DESCENDING, ASCENDING }

public enum AFFINITYTYPE { NONE, ALL, FIRE, WATER, EARTH, AIR }

// Asset "rarity" 1..4 minus one.
public enum PET_RARITY { COMMON, UNCOMMON, RARE, SUPERRARE }

public enum InvitationAction { SEND, ACCEPT, DECLINE, REVOKE }

public enum BlockListUpdateType { GET, REFRESH }
