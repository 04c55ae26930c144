/*
 * SyrirenSteam.c -- STAND-IN for the studio's native Steam wrapper (SyrirenSteam.dll).
 *
 * This is NOT Steamworks and talks to nothing: no network, no files. It plays a local Steam
 * client so that Engine/Steam/SteamWorks.cs (which P/Invokes "SyrirenSteam.dll" and is not
 * changed) runs on Linux:
 *   - Steam is running, Init succeeds, the app id is $SteamAppId or 480 (Valve's test app id).
 *   - The persona name is the user's login name ($USER, else getlogin(), else getpwuid()).
 *   - Stats are ready as soon as Init succeeded; achievements are kept in memory. Their names
 *     and descriptions are not known here, so both echo the achievement id.
 *   - Leaderboards are found/created by name (FindLeaderboard binds the game's slot id to it).
 *     Every posted score is kept (the API has no upload method, so there is no keep-best rule).
 *     DownloadScores ranks the entries by score descending (ties: earlier post first), ranks
 *     1..n. Every entry carries the persona name.
 *   - Steam Cloud is an in-memory file table: it lasts only as long as the process.
 *   - Asynchronous Steam results (find leaderboard, download scores, request stats) complete
 *     immediately, so RunCallbacks has nothing to do.
 * State survives Shutdown/Init (like a Steam client that keeps running). Returned strings point
 * at memory that stays valid until the process ends. Meant for a single (game) thread.
 *
 * Built by SyrirenSteam.targets:
 *   gcc -shared -fPIC -O2 -o $(OutDir)libSyrirenSteam.dll.so SyrirenSteam.c
 * .NET on Linux probes libSyrirenSteam.dll.so for DllImport("SyrirenSteam.dll").
 *
 * Marshalling (see the DllImports in SteamWorks.cs):
 *   - `bool` with [return: MarshalAs(UnmanagedType.I1)] -> C `bool` (1 byte);
 *   - SyrirenSteamStats_SetAchievement has no MarshalAs -> 4-byte Win32 BOOL -> C `int`;
 *   - `string` params (CharSet.Auto or default) -> UTF-8 `const char *` on Linux, may be NULL;
 *   - IntPtr returns -> `const char *` read by Marshal.PtrToStringAnsi.
 *   On Linux x64/arm64 Cdecl and StdCall are the same convention.
 */

#include <stdbool.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <pwd.h>

#define EXPORT __attribute__((visibility("default")))

/* ------------------------------------------------------------------ client state */

static bool s_initialized;
static bool s_statsReady;
static char s_persona[256];

static char *dup_str(const char *s)
{
    size_t n = strlen(s) + 1;
    char *d = (char *)malloc(n);
    if (d != NULL)
        memcpy(d, s, n);
    return d;
}

static const char *persona_name(void)
{
    if (s_persona[0] == '\0')
    {
        const char *name = getenv("USER");
        if (name == NULL || name[0] == '\0')
            name = getlogin();
        if (name == NULL || name[0] == '\0')
        {
            struct passwd *pw = getpwuid(getuid());
            name = (pw != NULL) ? pw->pw_name : NULL;
        }
        if (name == NULL || name[0] == '\0')
            name = "Player";
        strncpy(s_persona, name, sizeof(s_persona) - 1);
        s_persona[sizeof(s_persona) - 1] = '\0';
    }
    return s_persona;
}

/* ------------------------------------------------------------------ achievements */

typedef struct
{
    char *id;      /* never freed: handed out as the name/description string */
    bool achieved;
} Achievement;

static Achievement *s_achievements;
static int s_achievementCount;
static int s_achievementCapacity;

/* Finds an achievement by id; with create, adds it (locked) when missing. */
static Achievement *find_achievement(const char *id, bool create)
{
    int i;
    if (id == NULL)
        return NULL;
    for (i = 0; i < s_achievementCount; i++)
        if (strcmp(s_achievements[i].id, id) == 0)
            return &s_achievements[i];
    if (!create)
        return NULL;
    if (s_achievementCount == s_achievementCapacity)
    {
        int cap = s_achievementCapacity ? s_achievementCapacity * 2 : 32;
        Achievement *grown = (Achievement *)realloc(s_achievements, (size_t)cap * sizeof(Achievement));
        if (grown == NULL)
            return NULL;
        s_achievements = grown;
        s_achievementCapacity = cap;
    }
    s_achievements[s_achievementCount].id = dup_str(id);
    if (s_achievements[s_achievementCount].id == NULL)
        return NULL;
    s_achievements[s_achievementCount].achieved = false;
    return &s_achievements[s_achievementCount++];
}

/* ------------------------------------------------------------------ leaderboards */

typedef struct
{
    char *name;
    int *scores;   /* kept sorted: score descending, equal scores in posting order */
    int count;
    int capacity;
} Board;

typedef struct
{
    int slot;      /* the game's i_leaderboardID */
    int board;     /* index in s_boards */
} SlotBinding;

typedef struct
{
    int score;
    int rank;
} DownloadedEntry;

static Board *s_boards;
static int s_boardCount;
static int s_boardCapacity;

static SlotBinding *s_slots;
static int s_slotCount;
static int s_slotCapacity;

static bool s_leaderboardsReady;

static DownloadedEntry *s_downloaded;
static int s_downloadedCount;
static int s_downloadedCapacity;

static int board_by_name(const char *name)
{
    int i;
    for (i = 0; i < s_boardCount; i++)
        if (strcmp(s_boards[i].name, name) == 0)
            return i;
    if (s_boardCount == s_boardCapacity)
    {
        int cap = s_boardCapacity ? s_boardCapacity * 2 : 8;
        Board *grown = (Board *)realloc(s_boards, (size_t)cap * sizeof(Board));
        if (grown == NULL)
            return -1;
        s_boards = grown;
        s_boardCapacity = cap;
    }
    s_boards[s_boardCount].name = dup_str(name);
    if (s_boards[s_boardCount].name == NULL)
        return -1;
    s_boards[s_boardCount].scores = NULL;
    s_boards[s_boardCount].count = 0;
    s_boards[s_boardCount].capacity = 0;
    return s_boardCount++;
}

static Board *board_for_slot(int slot)
{
    int i;
    for (i = 0; i < s_slotCount; i++)
        if (s_slots[i].slot == slot)
            return &s_boards[s_slots[i].board];
    return NULL;
}

static bool bind_slot(int slot, int board)
{
    int i;
    for (i = 0; i < s_slotCount; i++)
    {
        if (s_slots[i].slot == slot)
        {
            s_slots[i].board = board;
            return true;
        }
    }
    if (s_slotCount == s_slotCapacity)
    {
        int cap = s_slotCapacity ? s_slotCapacity * 2 : 8;
        SlotBinding *grown = (SlotBinding *)realloc(s_slots, (size_t)cap * sizeof(SlotBinding));
        if (grown == NULL)
            return false;
        s_slots = grown;
        s_slotCapacity = cap;
    }
    s_slots[s_slotCount].slot = slot;
    s_slots[s_slotCount].board = board;
    s_slotCount++;
    return true;
}

static void board_insert(Board *b, int score)
{
    int pos;
    if (b->count == b->capacity)
    {
        int cap = b->capacity ? b->capacity * 2 : 16;
        int *grown = (int *)realloc(b->scores, (size_t)cap * sizeof(int));
        if (grown == NULL)
            return;
        b->scores = grown;
        b->capacity = cap;
    }
    /* after every entry with a score >= the new one: earlier posts win ties */
    pos = b->count;
    while (pos > 0 && b->scores[pos - 1] < score)
        pos--;
    memmove(&b->scores[pos + 1], &b->scores[pos], (size_t)(b->count - pos) * sizeof(int));
    b->scores[pos] = score;
    b->count++;
}

/* Copies ranks first..last (1-based, inclusive, clamped to the board) into the download buffer. */
static bool download_ranks(const Board *b, int first, int last)
{
    int rank;
    s_downloadedCount = 0;
    if (first < 1)
        first = 1;
    if (last > b->count)
        last = b->count;
    if (last < first)
        return true;
    if (last - first + 1 > s_downloadedCapacity)
    {
        DownloadedEntry *grown = (DownloadedEntry *)realloc(s_downloaded,
            (size_t)(last - first + 1) * sizeof(DownloadedEntry));
        if (grown == NULL)
            return false;
        s_downloaded = grown;
        s_downloadedCapacity = last - first + 1;
    }
    for (rank = first; rank <= last; rank++)
    {
        s_downloaded[s_downloadedCount].score = b->scores[rank - 1];
        s_downloaded[s_downloadedCount].rank = rank;
        s_downloadedCount++;
    }
    return true;
}

/* ------------------------------------------------------------------ cloud */

typedef struct
{
    char *name;
    unsigned char *data;
    int size;
} CloudFile;

static CloudFile *s_files;
static int s_fileCount;
static int s_fileCapacity;

static CloudFile *find_file(const char *name)
{
    int i;
    if (name == NULL)
        return NULL;
    for (i = 0; i < s_fileCount; i++)
        if (strcmp(s_files[i].name, name) == 0)
            return &s_files[i];
    return NULL;
}

/* ================================================================== exports */

/* bool [I1] */
EXPORT bool SyrirenSteam_Init(void)
{
    persona_name();
    s_initialized = true;
    s_statsReady = true;   /* the local client has its stats at hand */
    return true;
}

EXPORT void SyrirenSteam_Shutdown(void)
{
    /* The client keeps running: achievements, boards and cloud files stay for a later Init. */
    s_initialized = false;
    s_statsReady = false;
}

/* bool [I1] */
EXPORT bool SyrirenSteam_IsSteamRunning(void)
{
    return true;
}

/* Every asynchronous call completes at once, so there is nothing left to dispatch. */
EXPORT void SyrirenSteam_RunCallbacks(void)
{
}

/* IntPtr -> static string */
EXPORT const char *SyrirenSteamFriend_GetPersonaName(void)
{
    return persona_name();
}

/* UInt32 */
EXPORT uint32_t SyrirenSteamUtils_GetAppID(void)
{
    const char *env = getenv("SteamAppId");
    if (env != NULL && env[0] != '\0')
    {
        char *end;
        unsigned long v = strtoul(env, &end, 10);
        if (*end == '\0' && v > 0 && v <= 0xFFFFFFFFul)
            return (uint32_t)v;
    }
    return 480u;
}

/* ---- stats / achievements */

/* bool [I1] */
EXPORT bool SyrirenSteamStats_StatsReady(void)
{
    return s_statsReady;
}

EXPORT void SyrirenSteamStats_RequestStats(void)
{
    s_statsReady = true;   /* UserStatsReceived, delivered at once */
}

/* bool WITHOUT MarshalAs: 4-byte BOOL. Sets and "stores" the achievement. */
EXPORT int SyrirenSteamStats_SetAchievement(const char *l_achievementName)
{
    Achievement *a;
    if (l_achievementName == NULL || l_achievementName[0] == '\0')
        return 0;
    a = find_achievement(l_achievementName, true);
    if (a == NULL)
        return 0;
    a->achieved = true;
    return 1;
}

/* bool [I1] */
EXPORT bool SyrirenSteamStats_AchievementDone(const char *l_achievementName)
{
    Achievement *a = find_achievement(l_achievementName, false);
    return a != NULL && a->achieved;
}

/* IntPtr: the display name is not known here, so the id is echoed. */
EXPORT const char *SyrirenSteamStat_GetAchievementName(const char *l_achievementName)
{
    Achievement *a;
    if (l_achievementName == NULL || l_achievementName[0] == '\0')
        return "";
    a = find_achievement(l_achievementName, true);
    return a != NULL ? a->id : "";
}

/* IntPtr: the description is not known here, so the id is echoed. */
EXPORT const char *SyrirenSteamStat_GetAchievementDescription(const char *l_achievementName)
{
    return SyrirenSteamStat_GetAchievementName(l_achievementName);
}

/* ---- leaderboards */

/* bool [I1]: true once a FindLeaderboard has completed. */
EXPORT bool ParsiSteamStats_LeaderboardsReady(void)
{
    return s_leaderboardsReady;
}

/* Find-or-create by name, bound to the game's slot id; completes at once. */
EXPORT void ParsiSteamStats_FindLeaderboard(int i_leaderboardID, const char *l_leaderboardName)
{
    int board;
    if (l_leaderboardName == NULL || l_leaderboardName[0] == '\0')
        return;
    board = board_by_name(l_leaderboardName);
    if (board < 0)
        return;
    if (bind_slot(i_leaderboardID, board))
        s_leaderboardsReady = true;
}

/* bool [I1]: false for a slot no FindLeaderboard has bound (the managed side traces
 * "Invalid leaderboard") or an unknown fetch type. The result replaces the previous download.
 *   0 Global:      ranks i_minRange..i_maxRange (1-based, inclusive).
 *   1 AroundUsers: offsets i_minRange..i_maxRange around the user's best entry (rank 1 here,
 *                  since every entry is the user's), shifted to stay inside the board as Steam does.
 *   2 Friends:     every entry (the only friend is the user); the range is ignored. */
EXPORT bool SyrirenSteamStats_DownloadScores(int i_leaderboardID, int i_fetchType, int i_minRange, int i_maxRange)
{
    const Board *b = board_for_slot(i_leaderboardID);
    if (b == NULL)
        return false;
    switch (i_fetchType)
    {
    case 0:
        return download_ranks(b, i_minRange, i_maxRange);
    case 1:
    {
        long long first, last, size;
        if (b->count == 0)
            return download_ranks(b, 1, 0);
        if (i_maxRange < i_minRange)
        {
            int t = i_minRange;
            i_minRange = i_maxRange;
            i_maxRange = t;
        }
        size = (long long)i_maxRange - i_minRange + 1;
        first = 1 + (long long)i_minRange;   /* the user's entry is rank 1 */
        last = 1 + (long long)i_maxRange;
        if (first < 1)
        {
            first = 1;
            last = size;
        }
        if (last > b->count)
        {
            last = b->count;
            first = last - size + 1;
            if (first < 1)
                first = 1;
        }
        return download_ranks(b, (int)first, (int)last);
    }
    case 2:
        return download_ranks(b, 1, b->count);
    default:
        s_downloadedCount = 0;
        return false;
    }
}

/* Keeps every score posted to a bound slot; a score for an unbound slot is dropped. */
EXPORT void SyrirenSteamStats_PostScore(int i_leaderboardID, int l_score)
{
    Board *b = board_for_slot(i_leaderboardID);
    if (b != NULL)
        board_insert(b, l_score);
}

EXPORT int SyrirenSteamStats_GetScoreCount(void)
{
    return s_downloadedCount;
}

/* i_iScoreID: 0-based index into the last download. */
EXPORT int SyrirenSteamStats_GetScore(int i_iScoreID)
{
    if (i_iScoreID < 0 || i_iScoreID >= s_downloadedCount)
        return 0;
    return s_downloaded[i_iScoreID].score;
}

EXPORT int SyrirenSteamStats_GetScorerRank(int i_iScoreID)
{
    if (i_iScoreID < 0 || i_iScoreID >= s_downloadedCount)
        return 0;
    return s_downloaded[i_iScoreID].rank;
}

/* IntPtr: every entry is the local user's. */
EXPORT const char *SyrirenSteamStats_GetScorerName(int i_iScoreID)
{
    if (i_iScoreID < 0 || i_iScoreID >= s_downloadedCount)
        return "";
    return persona_name();
}

/* ---- cloud (in memory only) */

/* bool [I1]: stores (or replaces) the file. */
EXPORT bool SyrirenSteamCS_Write(const char *i_filename, const void *i_data, int l_dataSize)
{
    CloudFile *f;
    unsigned char *copy;
    if (i_filename == NULL || i_filename[0] == '\0' || l_dataSize < 0 || (i_data == NULL && l_dataSize > 0))
        return false;
    copy = (unsigned char *)malloc(l_dataSize > 0 ? (size_t)l_dataSize : 1u);
    if (copy == NULL)
        return false;
    if (l_dataSize > 0)
        memcpy(copy, i_data, (size_t)l_dataSize);
    f = find_file(i_filename);
    if (f == NULL)
    {
        char *name;
        if (s_fileCount == s_fileCapacity)
        {
            int cap = s_fileCapacity ? s_fileCapacity * 2 : 8;
            CloudFile *grown = (CloudFile *)realloc(s_files, (size_t)cap * sizeof(CloudFile));
            if (grown == NULL)
            {
                free(copy);
                return false;
            }
            s_files = grown;
            s_fileCapacity = cap;
        }
        name = dup_str(i_filename);
        if (name == NULL)
        {
            free(copy);
            return false;
        }
        f = &s_files[s_fileCount++];
        f->name = name;
        f->data = NULL;
    }
    free(f->data);
    f->data = copy;
    f->size = l_dataSize;
    return true;
}

/* int: bytes copied into i_data (at most l_dataSize); 0 for a missing file. */
EXPORT int SyrirenSteamCS_Read(const char *i_filename, void *i_data, int l_dataSize)
{
    const CloudFile *f = find_file(i_filename);
    int n;
    if (f == NULL || i_data == NULL || l_dataSize <= 0)
        return 0;
    n = f->size < l_dataSize ? f->size : l_dataSize;
    if (n > 0)
        memcpy(i_data, f->data, (size_t)n);
    return n;
}

/* int: 0 for a missing file. */
EXPORT int SyrirenSteamCS_FileSize(const char *i_filename)
{
    const CloudFile *f = find_file(i_filename);
    return f != NULL ? f->size : 0;
}

/* bool [I1] */
EXPORT bool SyrirenSteamCS_FileExists(const char *i_filename)
{
    return find_file(i_filename) != NULL;
}
