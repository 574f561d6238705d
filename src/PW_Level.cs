/*
 * Models one level: its metadata, its list of pages and the files that hold each page's data,
 * background, backscreen and the level thumbnail. Files live under a local directory chosen by the
 * level's list type, with a streaming-assets copy for campaign levels. LoadData is the main entry
 * point. If the level is neither in memory nor cached on disk, it queues downloads through
 * DownloadService and returns false. The shared progress field marks that download as running
 * until a callback sets it to 1, so callers retry LoadData, or GenerateMeshes, which wraps it,
 * until they get true. A per-type registry of shapes is rebuilt before each mesh generation and
 * again after deserialization.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// PW level. high level view on a Level
/// </summary>
[Serializable]
public class PW_Level {

    /// <summary>
    /// Powers of two so sides can be combined and tested bitwise, for example TOP | LEFT = 9 and (9
    /// &amp; LEFT) != 0.
    /// </summary>
    [System.Flags]
    public enum BLOCK {

        NONE = 0,
        TOP = 1,
        RIGHT = 2,
        BOTTOM = 4,
        LEFT = 8,

    };

    /// <summary>
    /// GetStatus only matches names from LOCAL up to COUNT; any other string, including "COUNT" and
    /// "INVALID", maps to INVALID.
    /// </summary>
    public enum STATUS {

        LOCAL,
        PUBLISHED,
        CAMPAIGN,
        UNTESTED,
        REJECTED,
        DELETED,
        COUNT,
        INVALID,
    }

    /// <summary>
    /// GetMode returns INVALID for any string other than the two mode names.
    /// </summary>
    public enum MODE {
        KILL_BLUE,
        ESCAPE,
        INVALID
    }

    /// <summary>
    /// COUNT closes the range of real difficulty values.
    /// </summary>
    public enum DIFFICULTY {

        EASY,
        NORMAL,
        HARD,
        UNTESTED,
        REJECTED,
        COUNT,
    }

    /// <summary>
    /// COUNT follows the last reason, so it equals the number of reasons.
    /// </summary>
    public enum REJECT_REASON {

        INAPPROPRIATE_CONTENT,
        PERSONNAL_CONTENT,
        COPYRIGHTED_CONTENT,
        TOO_DIFFICULT,
        TOO_EASY,
        NOT_A_DRAWING,
        COLOR_TOO_DARK,
        TOO_MUCH_BLUR,
        LINES_TOO_THIN,
        IMMEDIAT_WIN,
        NO_REASON,
        COUNT,

    }

    // *************************************************************************************
    [NonSerialized]
    private const int THUMB_SIZE = 128;

    /// <summary>
    /// Each value maps to its own file name suffix in GetFileName and GetResourceFileName.
    /// </summary>
    public enum FILETYPE
    {
        THUMBNAIL,
        PAGE_DATA,
        PAGE_BACKGROUND,
        PAGE_BACKSCREEN,
    }

    /// <summary>
    /// New levels start as LOCAL, and the copy constructor and SetWithMerge overwrite it with the
    /// source's status.
    /// </summary>
    public STATUS status = STATUS.LOCAL;

    /// <summary>
    /// The constructors set this to the first 10 hex digits of a new GUID. It is also the stem of
    /// every file name this level reads or writes.
    /// </summary>
    public string _id = string.Empty;

    [System.NonSerialized]
    public string cache_id = string.Empty; // _id of the level before we save it locally

    public string name;

    public PW_Color color;

    public string description;

    /// <summary>
    /// The mode property reads and replaces this config.
    /// </summary>
    public LevelConfig config = new LevelConfig(LEVEL_MODE.MARIO_LEAVE_SHEET);

    public Level.DIFFICULTY difficulty;

    public PW_SimpleUser author;

    public DateTime createdAt;

    public DateTime updatedAt;

    /// <summary>
    /// Copied from the source in the copy constructor, and taken unconditionally in SetWithMerge.
    /// </summary>
    public float bestScore;

    public string thumb_url; // thumb_url

    public string campaign; // campaign

    public int likes;

    public int runs;

    public int version;

    /// <summary>
    /// Defaults to (300, 78) in the first constructor.
    /// </summary>
    public Vector2Serializer startPosition;

    /// <summary>
    /// -1 means no score or rating yet. SetWithMerge copies these two fields only when the incoming
    /// value is above 0, so an unset value never replaces a known one.
    /// </summary>
    public float myBestScore = -1;

    public float myRating = -1;

    /// <summary>
    /// Set to 1 by the first constructor.
    /// </summary>
    public float zoom;

    /// <summary>
    /// IsValidCacheLocal treats this stamp as fresh for 5 minutes.
    /// </summary>
    public DateTime cacheLocal;

    /// <summary>
    /// Download state shared with the download callbacks. 0 means idle, a value strictly between 0
    /// and 1 means a download is running (loads start it at 0.01), and 1 means done. IsLoaded and
    /// LoadData refuse to report success while it is in the running range.
    /// </summary>
    [NonSerialized]
    public volatile float progress;

    /// <summary>
    /// Directory prefix for local files. The type setter recomputes it, and GetFileName,
    /// SaveLevelData and SaveThumb use it.
    /// </summary>
    [NonSerialized]
    private string path;

    [NonSerialized]
    private LIST_LEVEL_TYPE levelType;

    /// <summary>
    /// Copied from the source in the copy constructor.
    /// </summary>
    public bool myLike;

    /// <summary>
    /// Not serialized.
    /// </summary>
    [NonSerialized]
    public GameObject itemUI;

    /// <summary>
    /// Not serialized. LoadThumb and GenerateThumb fill it, and SaveThumb and getLevelThumbnailData
    /// generate it when it is null.
    /// </summary>
    [NonSerialized]
    public Texture2D thumb;

    /// <summary>
    /// One list per shape type, indexed by the enum value. It is not serialized, so OnDeserialized
    /// must rebuild it before any Register, Release, Count or Get call on a deserialized level.
    /// </summary>
    [NonSerialized]
    private List<PW_Shape>[] listOfShapesRecon = new List<PW_Shape>[(int)PW_Shape.SHAPE_TYPE.COUNT];



    // ***********************************************************************
    // constructor
    // ***********************************************************************
    public PW_Level(LIST_LEVEL_TYPE levelType) {

        // Builds an empty local level. Assigning type rather than the backing field also computes
        // path.
        color = new PW_Color();
        campaign = null;
        pages = new List<PW_Page>();

        type = levelType;
        // "N" formats the GUID as 32 hex digits without dashes, and only the first 10 are kept.
        _id = System.Guid.NewGuid().ToString("N").Substring(0, 10);
        description = string.Empty;
        difficulty = Level.DIFFICULTY.UNTESTED;
        name = string.Empty;
        zoom = 1;
        myBestScore = -1;
        myRating = -1;
        myLike = false;
        likes = 0;
        startPosition = new Vector2Serializer(300, 78);
        // Every slot in the registry gets an empty list, so the lookups below never hit a null
        // list for a valid type.
        for (var shape = PW_Shape.SHAPE_TYPE.BLUE; shape < PW_Shape.SHAPE_TYPE.COUNT; shape++) {

            listOfShapesRecon[(int)shape] = new List<PW_Shape>();

        }

        // 0 marks the level as idle, neither downloading nor done.
        progress = 0;

    } // PW_Level

    // ***********************************************************************
    // constructor
    // ***********************************************************************
    public PW_Level(PW_Level level, bool keepID = true) {

        // deep copy :

        pages = new List<PW_Page>();
        // Each page is rebuilt with PW_Page's copy constructor and reparented to this level, so
        // the copy's pages point at the new level and not the source.
        foreach (var page in level.pages)
        {

            var newPage = new PW_Page(page);
            newPage.level = this;
            pages.Add(newPage);

        }

        // Assigned through the property so path follows the source's list type.
        type = level.type;

        // When keepID is false the copy gets a new 10-digit id, so its files do not collide with
        // the source's files.
        if (keepID) {

            _id = level._id;

        } else {

            _id = System.Guid.NewGuid().ToString("N").Substring(0, 10);

        }
        myBestScore = level.myBestScore;
        description = level.description;
        cacheLocal = level.cacheLocal;
        difficulty = level.difficulty;

        color = level.color;
        name = level.name;
        zoom = level.zoom;

        thumb_url = level.thumb_url;
        myLike = level.myLike;
        likes = level.likes;
        runs = level.runs;
        version = level.version;
        startPosition = level.startPosition;

        // The registry is left empty, not copied, and filled again when meshes are generated.
        for (var shape = PW_Shape.SHAPE_TYPE.BLUE; shape < PW_Shape.SHAPE_TYPE.COUNT; shape++) {

            listOfShapesRecon[(int)shape] = new List<PW_Shape>();

        }

        status = level.status;

        author = level.author;
        createdAt = level.createdAt;
        updatedAt = level.updatedAt;

        myRating = level.myRating;

        campaign = level.campaign;

        bestScore = level.bestScore;

        // The config is rebuilt from the source's mode only, not assigned from it.
        config = new LevelConfig(level.config.mode);

        // The copy starts idle, whatever the source's download state was.
        progress = 0;
    } // PW_Level

    /// <summary>
    /// Turns a mode name into MODE. Matching is exact and case-sensitive.
    /// </summary>
    public static PW_Level.MODE GetMode(string modeStr) {

        switch (modeStr) {

            case "KILL_BLUE":           return PW_Level.MODE.KILL_BLUE;
            case "ESCAPE":              return PW_Level.MODE.ESCAPE;

        }

        return PW_Level.MODE.INVALID;
        
    } // GetMode

    /// <summary>
    /// Finds the STATUS whose enum name equals the string, for example "PUBLISHED" gives PUBLISHED.
    /// Null or unknown strings give INVALID.
    /// </summary>
    public static PW_Level.STATUS GetStatus(string statusStr) {

        for (var st = STATUS.LOCAL; st < STATUS.COUNT; st++) {

            if (statusStr == st.ToString()) {

                return st;

            }

        }

        return STATUS.INVALID;
        
    } // GetStatus

    /// <summary>
    /// Same name lookup for Level.DIFFICULTY. An unmatched string returns COUNT, which acts as the
    /// not-found value.
    /// </summary>
    public static Level.DIFFICULTY GetDifficulty(string difficultyStr) {

        for (var diff = Level.DIFFICULTY.EASY; diff < Level.DIFFICULTY.COUNT; diff++) {

            if (difficultyStr == diff.ToString()) {

                return diff;

            }

        }

        return Level.DIFFICULTY.COUNT;
        
    } // GetDifficulty

    /// <summary>
    /// Derived from config. Only MARIO_KILL_ALL_BLUE reads as KILL_BLUE, and every other config
    /// mode reads as ESCAPE.
    /// </summary>
    public MODE mode {
        get {
            if (config.mode == LEVEL_MODE.MARIO_KILL_ALL_BLUE) {
                return MODE.KILL_BLUE;
            } else {
                return MODE.ESCAPE;
            }

        }

        // Setting replaces config with a new one. KILL_BLUE selects MARIO_KILL_ALL_BLUE, and
        // ESCAPE or INVALID select MARIO_LEAVE_SHEET.
        set {
            if (value == MODE.KILL_BLUE) {
                config = new LevelConfig(LEVEL_MODE.MARIO_KILL_ALL_BLUE);
            } else {
                config = new LevelConfig(LEVEL_MODE.MARIO_LEAVE_SHEET);
            }
        }
    }

    // ***************************************
    public List<PW_Page> pages {

        get;

        private set;

    } // pages

    /// <summary>
    /// Wraps levelType so every change also refreshes path. Code that writes levelType directly
    /// leaves path as it was.
    /// </summary>
    public LIST_LEVEL_TYPE type {

        get {

            return levelType;
                
        }

        set {

            levelType = value;

            path = PW_ListLevels.GetPath(levelType);
            
        }

    }

    /// <summary>
    /// True only while a download is running, for example progress 0.01 or 0.5, but not 0 or 1.
    /// </summary>
    public bool IsDownloadInProgress() {

        return progress > 0 && progress < 1 ;

    }

    /// <summary>
    /// Compares against local time (DateTime.Now), so a cacheLocal set 4 minutes ago is valid and
    /// one set 6 minutes ago is not.
    /// </summary>
    public bool IsValidCacheLocal() {

        return (DateTime.Now - cacheLocal).TotalMinutes < 5;

    }

    // ***********************************************************************
    public PW_Page NewPage() {

        float x = 104;
        float y = 78;

        if (GetNumberOfPages() > 0) {

            // Starting at MinValue lets the first page always win. Because the test is strict, the
            // first of several pages with equal x supplies y.
            x = float.MinValue;
            y = float.MinValue;
            foreach (PW_Page page in pages) {
                if (x < page.position.x) {
                    x = page.position.x;
                    y = page.position.y;
                }
            }
        }

        PW_Page newPage = new PW_Page(this);
        newPage.position = new Vector2Serializer(PW_Page.PAGE_SIZE + x, y);

        return newPage;

    } // NewPage

    // ***********************************************************************
    public int GetNumberOfPages() {

        return pages.Count;

    } // GetNumberOfPages

    // ***********************************************************************
    public PW_Page GetPage(int index) {

        if (index < 0 || index >= pages.Count) {

            Debug.LogWarning("Index out of bounds: GetPage(" + index + ")");
            return null;

        }

        return pages[index];

    } // GetPage

    // ***********************************************************************
    void ClearShapesRecon() {

        // Empties each list but keeps the list objects.
        for (var shape = PW_Shape.SHAPE_TYPE.BLUE; shape < PW_Shape.SHAPE_TYPE.COUNT; shape++) {

            listOfShapesRecon[(int)shape].Clear();

        }

    } // ClearShapesRecon

    // ***********************************************************************
    public void RegisterShapeRecon(PW_Shape newShape) {

        // Types at or past COUNT have no slot and are ignored here, in ReleaseShapeRecon, in
        // CountShapeRecon (0) and in GetShapeRecon (null).
        if (newShape.type < PW_Shape.SHAPE_TYPE.COUNT) {

            listOfShapesRecon[(int)newShape.type].Add(newShape);

        }

    } // RegisterShapeRecon

    // ***********************************************************************
    public void ReleaseShapeRecon(PW_Shape newShape) {

        if (newShape.type < PW_Shape.SHAPE_TYPE.COUNT) {

            // Removes the first occurrence only, so a shape registered twice stays listed once.
            listOfShapesRecon[(int)newShape.type].Remove(newShape);

        }

    } // ReleaseShapeRecon

    // ***********************************************************************
    public int CountShapeRecon(PW_Shape.SHAPE_TYPE shapeType) {

        if (shapeType < PW_Shape.SHAPE_TYPE.COUNT) {

            return listOfShapesRecon[(int)shapeType].Count;

        }

        return 0;

    } // CountShapeRecon

    // ***********************************************************************
    public PW_Shape GetShapeRecon(PW_Shape.SHAPE_TYPE shapeType, int index) {

        if (shapeType < PW_Shape.SHAPE_TYPE.COUNT) {

            // A bad index returns null, the same as an unknown type.
            if (index >= 0 && index < listOfShapesRecon[(int)shapeType].Count) {


                return listOfShapesRecon[(int)shapeType][index];

            }

        }

        return null;

    } // GetShapeRecon

    // ***********************************************************************
    public void SetWithMerge(PW_Level level) {

        status = level.status;

        // The backing field is set directly, so path is not recomputed here; it changes only
        // through the path check further down.
        levelType = level.levelType;

        zoom = level.zoom;
        version = level.version;

        author = level.author;

        difficulty = level.difficulty;
        cacheLocal = level.cacheLocal;

        bestScore = level.bestScore;

        if (level._id.Length > 0) {

            _id = level._id;

        }

        if (level._id.Length > 0) {

            _id = level._id;

        }

        if (level.name.Length > 0) {

            name = level.name;

        }

        if (level.description.Length > 0) {

            description = level.description;

        }

        if (level.color != null) {

            color = level.color;

        }

        if (level.createdAt != default(DateTime)) {

            createdAt = level.createdAt;

        }

        if (level.updatedAt != default(DateTime)) {

            updatedAt = level.updatedAt;

        }

        if (level.thumb_url != null) {

            thumb_url = level.thumb_url;

        }

        if (level.runs > 0) {

            runs = level.runs;

        }

        if (level.likes > 0) {

            likes = level.likes;

        }

        if (level.campaign != null) {

            campaign = level.campaign;

        }

        if (level.config != null) {

            config = level.config;

        }
        
        // This level adopts the source's page list object itself and reparents every page to this
        // level.
        pages = level.pages;
        foreach (var page in pages) {

            page.level = this;

        }

        startPosition = level.startPosition;

        // path is copied only when the source has one, so an empty path does not replace this
        // level's directory.
        if (level.path.Length > 0) {

            path = level.path;

        }

        if (level.myBestScore > 0) {

            myBestScore = level.myBestScore;

        }

        if (level.myRating > 0) {

            myRating = level.myRating;

        }
        progress = level.progress;

    } // SetWithMerge

    /// <summary>
    /// True when page data is already in memory or when page 0's data and background files exist.
    /// On non-Android platforms the streaming-assets copies also count. Only page 0 is checked, and
    /// a disk hit sets progress to 1.
    /// </summary>
    public bool IsInCache() {

        var debugMode = false;
        if (debugMode) {
            Debug.Log("IsInCache(" + name + ", " + campaign + ")");
        }

        if (this.IsLoaded()) {

            if (debugMode) {
                Debug.Log("In Memory - IsInCache => true");
            }

            return true;

        }

        var fileName = GetFileName(FILETYPE.PAGE_DATA, 0);
        var fileNameBack = GetFileName(FILETYPE.PAGE_BACKGROUND, 0);
        if (File.Exists(fileName) &&
            File.Exists(fileNameBack)) {

            if (debugMode) {
                Debug.Log("Files exists => true");
            }
            progress = 1;
            return true;

        }

        // Streaming assets are read here with File.Exists only off Android. On Android they sit
        // inside the APK and are reached through DownloadService instead.
        if (Application.platform != RuntimePlatform.Android) {
            fileName = GetResourceFileName(FILETYPE.PAGE_DATA, 0);
            fileNameBack = GetResourceFileName(FILETYPE.PAGE_BACKGROUND, 0);
            if (File.Exists(fileName) &&
                File.Exists(fileNameBack)) {

                if (debugMode) {
                    Debug.Log("Files exists => true");
                }
                progress = 1;
                return true;

            }
        }

        // These logs run only when debugMode is set to true in code.
        if (debugMode) {
            Debug.Log("File.Exists(" + fileName + ") = " + File.Exists(fileName));
            Debug.Log("File.Exists(" + fileNameBack + ") = " + File.Exists(fileNameBack));
            Debug.Log("IsInCache => false");
        }
        return false;

    } // IsInCache

    /// <summary>
    /// True only if there is at least one page, every page has pageData and no download is running.
    /// Success also sets progress to 1 as a side effect.
    /// </summary>
    public bool IsLoaded() {

        if (pages == null) {

            return false;

        }

        if (pages.Count <= 0) {

            return false;

        }

        foreach (var page in pages) {

            if (page.pageData == null) {

                return false;

            }

        }

        if (progress > 0 && progress < 1) {

            return false;

        }

        progress = 1;

        return true;

    } // IsLoaded

    // ***********************************************************************
    // GenerateMeshes()
    // return true if all the data of our level has been generated i.e. all the robot, shape, meshes created
    public bool GenerateMeshes(COLLISION_TYPE collisonType = COLLISION_TYPE.COL_2D_POLYGON) {

        // need to load thecache before we can generate / reload (refresh shape)
        if (!LoadData()) {
            UnityEngine.Debug.Log("Level.Generate: data not loaded");
            return false;
        }

        if (!LoadThumb()) {

            Debug.LogError("Level.Generate: Invalid load thumb");

        }


        ClearShapesRecon();

        int pageIndex = 0;
        foreach (var page in pages) {

            if (!page.GenerateMeshes(pageIndex, collisonType)) {

                UnityEngine.Debug.LogError("Level.Generate: Generate failed");
                return false;
            }

            pageIndex++;

        }

        return true;

    } // GenerateMeshes

    IEnumerator LoadThumbFromCloud(RawImage rawImage) {

        if (thumb_url != null) {

            thumb = new Texture2D(4, 4);

            WWW thumbData = new WWW(thumb_url);
            yield return thumbData;

            // Only a downloaded image that decodes is saved as the thumbnail file.
            if (thumbData.error == null && thumb.LoadImage(thumbData.bytes)) {

                SaveThumb();

            }

            if (rawImage != null) {

                rawImage.texture = thumb;

            }

        }

    } // LoadThumbFromCloud

    /// <summary>
    /// Copies the streaming-assets thumbnail into the local thumbnail file through DownloadService.
    /// On success it loads that file into the image, and on failure it falls back to the cloud
    /// coroutine.
    /// </summary>
    void LoadThumbFromStreaming(RawImage rawImage) {

        if (!string.IsNullOrEmpty(GetResourceFileName(FILETYPE.THUMBNAIL))) {
            
            DownloadService.instance.RequestDownload(GetResourceFileName(FILETYPE.THUMBNAIL), 
                                                     GetFileName(FILETYPE.THUMBNAIL), 
                                                     delegate (bool success) {
                                                         if (success) {
                
                                                             if (File.Exists(GetFileName(FILETYPE.THUMBNAIL))) {
                                                                LoadThumb(rawImage);
                                                             }
                                                         } else {
                                                            Game.instance.StartCoroutine(LoadThumbFromCloud(rawImage));
                                                         }

                                                     });

        }

    } // LoadThumbFromStreaming

    /// <summary>
    /// Same as LoadThumb(null): loads thumb without updating any image.
    /// </summary>
    public bool LoadThumb() {

        return LoadThumb(null);

    }

    /// <summary>
    /// Tries, in order: the thumb already in memory when an image is given, the thumbnail file,
    /// generating one from page 0's background, then an async fetch from streaming assets (Android
    /// campaign levels) or the cloud. It returns false whenever the result arrives later.
    /// </summary>
    public bool LoadThumb(RawImage rawImage) {

        // we already have load the thumb
        if (rawImage != null) {

            if (thumb != null) {

                rawImage.texture = thumb;
                return true;

            } else {

                // Clears the image so it shows nothing until a load finishes.
                rawImage.texture = null;

            }

        }

        var fileName = FindFileName(FILETYPE.THUMBNAIL);
        
        if (!File.Exists(fileName)) {

            if (GetTexturePresentation() != null &&
                GenerateThumb(rawImage)) {

                return true;

            }

            if (Application.platform == RuntimePlatform.Android && type == LIST_LEVEL_TYPE.CAMPAIGN) {
                LoadThumbFromStreaming(rawImage);
            } else {
                Game.instance.StartCoroutine(LoadThumbFromCloud(rawImage));
            }

            return false;

        }

        // Reads the file FindFileName picked, which may be the streaming-assets copy off Android.
        var bytes = File.ReadAllBytes(fileName);

        // A file of 256 bytes or less is treated as a broken thumbnail, and only it is removed.
        if (bytes != null && bytes.Length > 256) {

            // A thumbnail is set only from files over 256 bytes, and the result is whether
            // LoadImage could decode them.
            thumb = new Texture2D(4, 4);
            var result = thumb.LoadImage(bytes);

            if (rawImage != null) {

                rawImage.texture = thumb;

            }

            return result;

        } else {

            // bad file got clean it
            File.Delete(GetFileName(FILETYPE.THUMBNAIL));
            return false;

        }

    } // LoadThumb

    /// <summary>
    /// Queues the backscreen, background and data downloads for each page that has URLs, and saves
    /// them to the local file names. It does nothing when the first page exists but has no dataUrl.
    /// </summary>
    public void LoadLevelDataFromGoogle() {

        if (this.GetFirstPage() != null &&
            string.IsNullOrEmpty(this.GetFirstPage().dataUrl)) {

            return;

        }

        int pageIndex = 0;
        // 0.01 puts progress in the running range, so LoadData and IsLoaded wait until the
        // callback sets it to 1.
        progress = 0.01f;
        var queue = new Queue<DownloadService.SubRequest>();

        foreach (var page in pages) {

            if (page == null) {

                continue;
            
            }

            if (!string.IsNullOrEmpty(page.backscreenUrl)) {

                queue.Enqueue(new DownloadService.SubRequest(page.backscreenUrl, GetFileName(FILETYPE.PAGE_BACKSCREEN, pageIndex)));

            }

            if (!string.IsNullOrEmpty(page.backgroundUrl)) {

                queue.Enqueue(new DownloadService.SubRequest(page.backgroundUrl, GetFileName(FILETYPE.PAGE_BACKGROUND, pageIndex)));

            }

            if (!string.IsNullOrEmpty(page.dataUrl)) {

                queue.Enqueue(new DownloadService.SubRequest(page.dataUrl, GetFileName(FILETYPE.PAGE_DATA, pageIndex)));

            }

            // Null pages are skipped before this increment, so file indices only match page
            // indices when no page is null.
            pageIndex++;

        }

        DownloadService.instance.RequestDownload(queue, this, delegate (bool success) {

            if (!success) {

                Debug.LogError("Download Failed " + _id);
            }

            // Set to 1 even on failure. The next LoadData then finds no files and starts another
            // download.
            progress = 1;
        });

    } // LoadLevelDataFromGoogle

    /// <summary>
    /// Android-only: copies the level's packaged files from streaming assets into the local
    /// directory. Other platforms log an error and use the cloud path instead.
    /// </summary>
    public void LoadLevelDataFromStreamingAssets() {
        
        if (Application.platform != RuntimePlatform.Android) {

            Debug.LogError("No Way to be here (streaming)");
            LoadLevelDataFromGoogle();
            return;
        }

        if (this.GetFirstPage() != null &&
            string.IsNullOrEmpty(this.GetResourceFileName(FILETYPE.PAGE_DATA))) {

            return;

        }

        int pageIndex = 0;
        progress = 0.01f;
        var queue = new Queue<DownloadService.SubRequest>();

        foreach (var page in pages) {

            if (page == null) {

                continue;
            
            }

            // A backscreen is copied only for pages that have a backscreen URL. Backgrounds and
            // data are queued for every page.
            if (!string.IsNullOrEmpty(page.backscreenUrl) && !string.IsNullOrEmpty(GetResourceFileName(FILETYPE.PAGE_BACKSCREEN, pageIndex))) {

                queue.Enqueue(new DownloadService.SubRequest(GetResourceFileName(FILETYPE.PAGE_BACKSCREEN, pageIndex), GetFileName(FILETYPE.PAGE_BACKSCREEN, pageIndex)));

            }

            if (!string.IsNullOrEmpty(GetResourceFileName(FILETYPE.PAGE_BACKGROUND, pageIndex))) {

                queue.Enqueue(new DownloadService.SubRequest(GetResourceFileName(FILETYPE.PAGE_BACKGROUND, pageIndex), GetFileName(FILETYPE.PAGE_BACKGROUND, pageIndex)));

            }

            if (!string.IsNullOrEmpty(GetResourceFileName(FILETYPE.PAGE_DATA, pageIndex))) {

                queue.Enqueue(new DownloadService.SubRequest(GetResourceFileName(FILETYPE.PAGE_DATA, pageIndex), GetFileName(FILETYPE.PAGE_DATA, pageIndex)));

            }

            pageIndex++;

        }

        DownloadService.instance.RequestDownload(queue, this, delegate (bool success) {
            if (success) {

                progress = 1;

            } else {

                Debug.LogError("download failed " + _id);

                // If copying fails, the cloud download is tried next, and it sets progress to 1
                // when it ends.
                LoadLevelDataFromGoogle();
            }

        });

    } // LoadLevelDataFromStreamingAssets

    /// <summary>
    /// Returns true only when every page has its data and background ready in memory. If files are
    /// missing it starts a download (streaming assets for Android campaign levels of season 3 or
    /// lower, the cloud otherwise) and returns false. Callers poll it again later.
    /// </summary>
    public bool LoadData() {

        var debugMode = false;

        if (debugMode) {

            Debug.Log("LoadData(" + name + ") pages=" + pages.Count);
        }

        if (IsLoaded()) {

            if (debugMode) {
                UnityEngine.Debug.Log("LoadData => Already loaded");
            }
            return true;

        }

        // A running download means the files are not complete yet, so another one is not started.
        if (progress > 0 && progress < 1) {

            if (debugMode) {
                UnityEngine.Debug.Log("loading already in progress: please wait");
            }
            return false;

        }

        if (!IsInCache()) {

            if (Application.platform == RuntimePlatform.Android && type == LIST_LEVEL_TYPE.CAMPAIGN && Campaign.GetSeason(campaign) <= 3) {

                LoadLevelDataFromStreamingAssets();
            
            } else {

                LoadLevelDataFromGoogle();

            }
            

            // False here means loading has started, not that it failed.
            return false;
        }

        int pageIndex = 0;
        foreach (var page in pages) {

            if (page.pageData == null) {

                string path = FindFileName(FILETYPE.PAGE_DATA, pageIndex);
                if (debugMode) {
                    UnityEngine.Debug.Log("PW_PageData.LoadFile(" + path + ")");
                }
                // FindFileName may point to the streaming-assets copy, which LoadData reads
                // directly only off Android.
                page.pageData = PW_PageData.LoadFile(path);
                // A page data file that cannot be read starts a cloud download and aborts the
                // whole load.
                if (page.pageData == null) { // we need to download it ?
                    LoadLevelDataFromGoogle();
                    if (debugMode) {
                        UnityEngine.Debug.Log("loading in progress now: please wait");
                    }
                    return false;

                }

                page.pageData.page = page;
                progress = 1;
            }

            if (page.pageData.textureBackground == null) {

                string path = FindFileName(FILETYPE.PAGE_BACKGROUND, pageIndex);
                // A missing background fails the load without starting any download.
                if (!File.Exists(path)) {

                    Debug.LogError("File " + path + " doesn't exist");
                    return false;
                }

                var bytes = File.ReadAllBytes(path);

                if (bytes != null) {

                    page.pageData.textureBackground = new Texture2D(4, 4);
                    if (!page.pageData.textureBackground.LoadImage(bytes)) {

                       Debug.LogError("Cannot load image");
                        // An undecodable background file is deleted so a later load does not keep
                        // reading it.
                        File.Delete(path);
                        return false;

                    }

                }

            }

            // Only pages with a custom backscreen need a texture. Off the local file,
            // backscreenUrl is tried as a path. If neither exists the page still loads, without a
            // backscreen.
            if (page.pageData.textureBackscreen == null && page.backscreenType == PW_Page.BACKSCREEN_TYPE._CUSTOM) {

                string path = FindFileName(FILETYPE.PAGE_BACKSCREEN, pageIndex);
                if (!File.Exists(path)) {
                    path = page.backscreenUrl;
                }

                if (File.Exists(path)) {


                    var bytes = File.ReadAllBytes(path);

                    if (bytes != null) {

                        page.pageData.textureBackscreen = new Texture2D(4, 4);
                        if (!page.pageData.textureBackscreen.LoadImage(bytes)) {

                            Debug.LogError("Cannot load image");
                            File.Delete(path);
                            return false;

                        } 

                    }

                }

            }

            // ------------------------------

            for (int i = 0; i < page.pageData.shapes.Count; i++) {

                var shape = page.pageData.shapes[i];
                if (shape != null) {

                    // Every shape gets this page's background texture, whether it was just loaded
                    // or already in memory.
                    shape.backgroundTexture = page.pageData.textureBackground;

                }
            }

            pageIndex++;

        }

        return true;

    } // LoadData

    /// <summary>
    /// Writes the thumbnail and then the page data. Only the page data result is returned.
    /// </summary>
    public bool SaveAll() {

        SaveThumb();
        return SaveLevelData();

    } // SaveAll

    /// <summary>
    /// Saves each page's data under path with the name _id_&lt;index&gt;. Pages without data are
    /// skipped with a warning but still use up their index. The first failed save stops the loop
    /// and returns false.
    /// </summary>
    bool SaveLevelData() {
        bool debugMode = false;

        if(debugMode) {
            Debug.Log("SaveLevelData(" + name + ") pages=" + pages.Count);
        }
        int page = 0;
        foreach (var data in pages) {

            if (data.pageData != null) {

                if (!data.pageData.SaveFile(path, _id + '_' + page.ToString())) {

                    return false;

                }

            } else {

                Debug.LogWarning("Cannot Save (" + name + ") : pages[" + page + "].pageData == null");

            }

            page++;

        }

        return true;
    } // SaveLevelData

    /// <summary>
    /// Deletes the local thumbnail and each page's data, background and backscreen files under
    /// path. Streaming-assets copies are untouched.
    /// </summary>
    public void EraseLocalFile() {

        if (File.Exists(GetFileName(FILETYPE.THUMBNAIL))) {

            File.Delete(GetFileName(FILETYPE.THUMBNAIL));

        }

        for (int index = 0; index < pages.Count; index++) {

            if (File.Exists(GetFileName(FILETYPE.PAGE_DATA, index))) {

                File.Delete(GetFileName(FILETYPE.PAGE_DATA, index));

            }

            if (File.Exists(GetFileName(FILETYPE.PAGE_BACKGROUND, index))) {

                File.Delete(GetFileName(FILETYPE.PAGE_BACKGROUND, index));

            }
            
            if (File.Exists(GetFileName(FILETYPE.PAGE_BACKSCREEN, index))) {

                File.Delete(GetFileName(FILETYPE.PAGE_BACKSCREEN, index));

            }

        }

    } // EraseLocalFile

    /// <summary>
    /// Writes thumb as PNG to the local thumbnail file, generating it from page 0 first if needed
    /// and creating path's directory if it is missing. If no thumb can be made, nothing is written.
    /// </summary>
    void SaveThumb() {

        if (thumb == null) {

            GenerateThumb();

        }

        if (thumb != null) {

            var bytes = thumb.EncodeToPNG();
            if (!Directory.Exists(path)) {

                Directory.CreateDirectory(path);
                Debug.Log("The directory '" + path + "' was created successfully at {0}.");

            }
            var file = new BinaryWriter(new FileStream(GetFileName(FILETYPE.THUMBNAIL), FileMode.Create));
            if (file != null) {

                file.Write(bytes);
                file.Close();


            }

        }

    } // SaveThumb

    public PW_Page GetFirstPage() {

        if (pages.Count < 1) {

            return null;

        }

        return pages[0];

    } // GetFirstPage

    /// <summary>
    /// index is compared before it is decremented, so with 3 pages the test sees 3 and the method
    /// returns pages[2]. With 0 pages it returns null.
    /// </summary>
    public PW_Page GetLastPage() {

        var index = pages.Count;
        if (index-- <= 0) {

            return null;

        }

        return pages[index];

    } // GetLastPage

    /// <summary>
    /// The first page's background texture, or null when there are no pages or no data. LoadThumb
    /// uses it to decide whether a thumbnail can be generated.
    /// </summary>
    public Texture2D GetTexturePresentation() {

        if (pages.Count <= 0) {
            return null;
        }

        if (pages[0].pageData == null) {

            return null;

        }

        return pages[0].pageData.textureBackground;

    } // GetTexturePresentation

    /// <summary>
    /// Meshes count as loaded when the first page has data and a GameObject; other pages are not
    /// checked.
    /// </summary>
    public bool IsMeshesLoaded() {

        if (pages.Count <= 0) {
            return false;
        }

        if (pages[0].pageData == null) {
            return false;
        }

        return pages[0].gameObject != null;

    } // IsMeshesLoaded

    /// <summary>
    /// Compares references, so an equal-looking copy of a page is not found (-1).
    /// </summary>
    public int FindPageIndex(PW_Page page) {

        for (int i = 0; i < pages.Count; i++) {
            if (pages[i] == page) {
                return i;
            }
        }

        return -1;

    } // FindPageIndex

    public void RemovePage(PW_Page page) {

        var index = FindPageIndex(page);
        if (index != -1) {

            RemovePage(index);

        }

    } // RemovePage

    /// <summary>
    /// Out-of-range indices, including -1 from an empty list, are ignored. The removed page's data
    /// is cleared and its GameObject destroyed before the page leaves the list.
    /// </summary>
    public void RemovePage(int pageIndex) {

        if (pageIndex < 0 || pageIndex >= pages.Count) {

            return;

        }

        var page = pages[pageIndex];
        if (page.pageData != null) {

            page.pageData.Clear();
            page.pageData = null;
        }

        if (page.gameObject != null) {
            UnityEngine.Object.Destroy(page.gameObject);
            page.gameObject = null;
        }

        pages.RemoveAt(pageIndex);
        // Later page objects are renamed to their new index. Removing page 1 of 4 renames old
        // pages 2 and 3 to "1" and "2".
        for (int i = pageIndex; i < pages.Count; i++) {

            page = pages[i];
            if (page != null) {

                if (page.gameObject != null) {
                    page.gameObject.name = i.ToString();
                }
            }
        }

    } // RemovePage

    public void RemoveLastPage() {

        RemovePage(pages.Count - 1);

    } // RemoveLastPage

    public void ClearData() {

        foreach (var page in pages) {

            page.ClearData();

        }

    } // ClearData

    public void ClearMeshes() {

        foreach (var page in pages) {

            page.ClearMeshes();

        }

    } // ClearMeshes

    /// <summary>
    /// With force set, the saved thumbnail file is deleted first. Either way, thumb is rebuilt in
    /// memory from page 0's background.
    /// </summary>
    public bool GenerateThumb(bool force = false) {

        if(force && File.Exists(GetFileName(FILETYPE.THUMBNAIL))) { // if file exists -> erase it for force generation
            File.Delete(GetFileName(FILETYPE.THUMBNAIL));
        }

        return GenerateThumb(null);

    }

    /// <summary>
    /// Copies page 0's background and rescales the copy to 128x128, ignoring the source aspect
    /// ratio. It needs page data and a background texture, and returns false without them.
    /// </summary>
    public bool GenerateThumb(RawImage rawImage) {

        if (pages.Count <= 0) {

            return false;

        }

        if (pages[0].pageData == null) {

            Debug.LogError("Cannot generate thumb if there is no data level");
            return false;

        }

        var original = pages[0].pageData.textureBackground;
        if (original == null) {

            Debug.LogError("Cannot generate thumb if there is no texture in Data level");
            return false;

        }

        thumb = Texture2D.Instantiate<Texture2D>(original);
        TextureScale.Bilinear(thumb, THUMB_SIZE, THUMB_SIZE);

        if (rawImage != null) {

            rawImage.texture = thumb;

        }

        return true;

    } // GenerateThumb


    // ***********************************************************************
    public int GetNumberOfShape(PW_Shape.SHAPE_TYPE shapeType) {

        int count = 0;
        foreach (var page in pages) {

            if (page != null && page.pageData != null) {

                count += page.pageData.GetNumberOfShapes(shapeType);

            }

        }

        return count;

    } // GetNumberOfShape

    /// <summary>
    /// Turns on the Collider on each page's root object. Objects without that component are
    /// skipped.
    /// </summary>
    public void ColliderOnSreen() {

        foreach (var page in pages) {

            if (page != null) {

                if (page.gameObject != null) {

                    if (page.gameObject.GetComponent<Collider>() != null) {
                        var collider = page.gameObject.GetComponent<Collider>();
                        collider.enabled = true;
                    }

                }

            }

        }

    } // ColliderOnSreen

    /// <summary>
    /// PNG bytes of thumb, generated from page 0 if needed, or null when no thumb can be made.
    /// </summary>
    public byte[] getLevelThumbnailData() {

        if (thumb == null) {

            GenerateThumb();

        }

        if (thumb != null) {

            return thumb.EncodeToPNG();

        }

        return null;

    } // getLevelThumbnailData

    /// <summary>
    /// Restores what serialization does not keep: a fresh shape registry and each page's link back
    /// to this level. It also resets backscreenColor to white unless the page uses a uniform
    /// backscreen and already has a color. Always returns true.
    /// </summary>
    public bool OnDeserialized() {

        listOfShapesRecon = new List<PW_Shape>[(int)PW_Shape.SHAPE_TYPE.COUNT];
        for (var shape = PW_Shape.SHAPE_TYPE.BLUE; shape < PW_Shape.SHAPE_TYPE.COUNT; shape++) {

            listOfShapesRecon[(int)shape] = new List<PW_Shape>();

        }

        foreach (var page in pages) {

            page.level = this;

            if (page.backscreenColor == null ||
                page.backscreenType != PW_Page.BACKSCREEN_TYPE._UNI) {

                page.backscreenColor = new PW_Color();
                page.backscreenColor.SetWhite();
            }

        }

        return true;
    } // OnDeserialized

    /// <summary>
    /// Multi-line debug dump of the level fields followed by each page's own ToString.
    /// </summary>
    public override string ToString() {

        var str = string.Empty;

        str += "id : \t" + _id + ")\n";
        str += "version : \t" + version + "\n";
        str += "likes : \t" + likes + "\n";
        str += "my_like : \t" + myLike + "\n";
        str += "runs : \t" + runs + "\n";
        str += "status : \t" + status + "\n";
        str += "description : \t" + description + "\n";
        str += "campaign : \t" + campaign + "\n";
        str += "createdAt : \t" + createdAt + "\n";
        str += "updatedAt : \t" + updatedAt + "\n";
        str += "zoom : \t" + zoom + "\n";
        str += "color : \t" + color.ToString() + "\n";
        str += "type : \t" + type + "\n";
        str += "progress : \t" + progress + "\n";
        str += "bestScore : \t" + bestScore + "\n";
        str += "position : \t" + startPosition.ToString() + "\n";
        str += "nb pages : \t" + pages.Count + "\n";
        foreach (var page in pages) {

            str += "--------------------\n";
            str += page.ToString();

        }

        return str;

    } // ToString

    /// <summary>
    /// Off Android, campaign levels of season 3 or lower prefer their streaming-assets file when it
    /// exists. Every other case, and a missing resource file, uses the local file under path.
    /// </summary>
    public string FindFileName(FILETYPE fileType, int page = 0) {

        if (Application.platform != RuntimePlatform.Android) {

            if (type == LIST_LEVEL_TYPE.CAMPAIGN) {

                if (Campaign.GetSeason(campaign) <= 3) {

                    var resFileName = GetResourceFileName(fileType, page);
                    if (File.Exists(resFileName)) {

                        return resFileName;

                    }
                }
            }
        }
        return GetFileName(fileType, page);

    } // FindFileName

    /// <summary>
    /// Builds local names from path and _id with no separator added, so path must already end with
    /// one. For _id "a1", page 2 gives a1_2.png (background), a1_2bs.png (backscreen), a1_2.dat
    /// (data), and the thumbnail is a1s.png whatever the page.
    /// </summary>
    public string GetFileName(FILETYPE fileType, int page = 0) {

        var str = path + _id;
        switch (fileType) {

            case FILETYPE.THUMBNAIL:
                return str + "s.png";

            case FILETYPE.PAGE_BACKGROUND:
                return str + '_' + page.ToString() + ".png";

            case FILETYPE.PAGE_BACKSCREEN:
                return str + '_' + page.ToString() + "bs.png";

            case FILETYPE.PAGE_DATA:
                return str + '_' + page.ToString() + ".dat";

            default:
                return string.Empty;
        }

    } // GetFileName

    /// <summary>
    /// Same naming scheme as GetFileName, rooted in the streaming assets folder instead of path.
    /// </summary>
    public string GetResourceFileName(FILETYPE fileType, int page = 0) {

        var str = Application.streamingAssetsPath + "/" + _id;
        switch (fileType) {

            case FILETYPE.THUMBNAIL:
                return str + "s.png";

            case FILETYPE.PAGE_BACKGROUND:
                return str + '_' + page.ToString() + ".png";

            case FILETYPE.PAGE_BACKSCREEN:
                return str + '_' + page.ToString() + "bs.png";

            case FILETYPE.PAGE_DATA:
                return str + '_' + page.ToString() + ".dat";

            default:
                return string.Empty;
        }

    } // GetResourceFileName

} // class PW_Level
