/*
 * Fills up to three recent-model slots on the home screen from
 * Preferences.Instance.RecentlyOpenedModels, newest first, paged by the navigation component's
 * Index. Each slot shows a thumbnail read from the model file, the file name and a short info
 * line. Clicking a slot opens that file and closes the home screen, while the New button creates
 * an empty model instead. UpdateRecentCreations runs at Start and on each page change. It prunes
 * paths whose files no longer exist, and it blanks and disables every slot left without a model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using LitJson;
using Ionic.Zip;

public class HomeScreen_RecentCreations : MonoBehaviour {

    public SBButton m_Button_New;
    public List<GameObject> m_GameObject_RecentItems;

    /// <summary>
    /// These are parallel lists with one entry per slot, in m_GameObject_RecentItems order, filled
    /// in InitComponents. The same index addresses a slot's texture, labels, placeholder, hover
    /// object and listener.
    /// </summary>
    private List<UITexture> m_Texutre_RecentCreation = new List<UITexture>();
    private List<UILabel> m_UILabel_RecentCreationFileName = new List<UILabel>();
    private List<UILabel> m_UILabel_RecentCreationInfo = new List<UILabel>();
    private List<GameObject> m_GameObject_RecentCreationNoPreview = new List<GameObject>();
    private List<GameObject> m_GameObject_RecentCreationHover = new List<GameObject>();
    private List<UIEventListener> m_EventListener_RecentCreation = new List<UIEventListener>();

    void OnClickRecentCreation( string filePath ) {
        BLStudioWrapper.Instance.openModelByPath( filePath, false );
        HomeScreen.Current.HandleClose( false );
    }

    private Texture GetThumbnailFromModelFile( string path, int size ) {
        var byteArray = LDrawFile.ThumbnailBytesByPath( path );
        if( byteArray == null ) {
            return null;
        }

        // The size is the slot width; LoadImage then resizes the texture to the decoded image's
        // dimensions.
        Texture2D thumbnail = new Texture2D( size, size );
        thumbnail.LoadImage( byteArray );
        return thumbnail;
    }

    private string GetInfo( string modelPath ) {
        string ret = string.Empty;

        // The extension decides the info text. A .io archive reports its part count, .ldr and .mpd
        // read as LDraw file, .lxf reads as LDD file, and anything else gets an empty string.
        if( modelPath.EndsWith( ".io" ) ) {
            using( MemoryStream outputStream = new MemoryStream() ) {
                ZipFile zip = new ZipFile( modelPath );
                try {
                    zip.Password = "soho0909";
                    // Only an entry named exactly .info is extracted into the stream. Errors while
                    // opening or reading the archive are swallowed, which leaves the stream empty.
                    foreach( ZipEntry entry in zip.Entries ) {
                        if( entry.FileName.Equals( ".info" ) ) {
                            entry.Extract( outputStream );
                        }
                    }
                    zip.Dispose();
                }
                catch {
                }

                string rawText = Encoding.UTF8.GetString( outputStream.ToArray() );
                // An empty stream, or JSON without total_parts, throws here and yields Old .io
                // file. For example, total_parts 250 gives 250 Parts.
                try {
                    JsonData infoJson = JsonMapper.ToObject( rawText );
                    ret = infoJson[ "total_parts" ].ToString() + " Parts";
                }
                catch( Exception ) {
                    Debug.Log( "Old .io file (total_parts not given)" );
                    ret = "Old .io file";
                }
            }
        }
        else if( modelPath.EndsWith( ".ldr" ) || modelPath.EndsWith( ".mpd" ) ) {
            ret = "LDraw file";
        }
        else if( modelPath.EndsWith( ".lxf" ) ) {
            ret = "LDD file";
        }

        return ret;
    }

    private void InitComponents() {
        // Components are looked up only while the lists are empty, so later calls append no
        // duplicates. Each item needs a Preview child holding Sprite and Hover, and an Info child
        // holding FileName and Parts.
        if( m_Texutre_RecentCreation.Count == 0 ) {
            for( int i = 0; i < m_GameObject_RecentItems.Count; ++i ) {
                GameObject recentItems = m_GameObject_RecentItems[ i ];
                m_Texutre_RecentCreation.Add( recentItems.transform.Find( "Preview" ).GetComponent<UITexture>() );
                m_UILabel_RecentCreationFileName.Add( recentItems.transform.Find( "Info" ).Find( "FileName" ).GetComponent<UILabel>() );
                m_UILabel_RecentCreationInfo.Add( recentItems.transform.Find( "Info" ).Find( "Parts" ).GetComponent<UILabel>() );
                m_GameObject_RecentCreationNoPreview.Add( recentItems.transform.Find( "Preview" ).Find( "Sprite" ).gameObject );
                m_GameObject_RecentCreationHover.Add( recentItems.transform.Find( "Preview" ).Find( "Hover" ).gameObject );
                m_EventListener_RecentCreation.Add( recentItems.GetComponent<UIEventListener>() );
            }
        }

        UpdateRecentCreations();
    }

    private void UpdateRecentCreations() {
        if( m_Texutre_RecentCreation.Count == 0  ) {
            InitComponents();
        }

        var recentlyOpenedModels = Preferences.Instance.RecentlyOpenedModels;
        var numOfModels = recentlyOpenedModels.RecentlyOpenedModelPathList.Count;
        // At most three slots are filled per page.
        var maxNumOfModels = Mathf.Min( 3, recentlyOpenedModels.RecentlyOpenedModelPathList.Count );

        int numOfCorrectModels = 0;
        List<string>	invalidModelPathList = new List<string>();

        // Missing files are pruned before display so they cannot take a slot. numOfModels keeps
        // the count from before the pruning, and the later loop stops once the index turns
        // negative.
        for( int i = 0; i < numOfModels; ++i ) {
            if( !System.IO.File.Exists( recentlyOpenedModels.RecentlyOpenedModelPathList[ i ] ) ) {
                invalidModelPathList.Add( recentlyOpenedModels.RecentlyOpenedModelPathList[ i ] );
            }
        }

        foreach( var invalidModelPath in invalidModelPathList ) {
            recentlyOpenedModels.RemoveModel( invalidModelPath );
        }
        invalidModelPathList.Clear();

        for( int i = 0; i < numOfModels && numOfCorrectModels < maxNumOfModels; ++i ) {
            // Walks the list from its end, so the most recently added path comes first, and skips
            // three paths per page. Example: 5 paths with navigation Index 1 give index 5-1-0-3 =
            // 1, then 0, then -1, which ends the loop after two slots.
            int index = recentlyOpenedModels.RecentlyOpenedModelPathList.Count - 1 - i - ( ( HomeScreen_RecentCreations_Navigation.Current == null ) ? 0 : HomeScreen_RecentCreations_Navigation.Current.Index * 3 );
            string modelPath = null;
            if( index >= 0 ) {
                modelPath = recentlyOpenedModels.RecentlyOpenedModelPathList[ index ];
            }
            else {
                break;
            }

            if( modelPath == null ) {
                continue;
            }

            try {
                string modelName;
                // The name is the text after the last directory separator, or the whole path when
                // it has none.
                if( modelPath.Contains( "" + System.IO.Path.DirectorySeparatorChar ) ) {
                    modelName = modelPath.Substring( modelPath.LastIndexOf( ( System.IO.Path.DirectorySeparatorChar ) ) + 1 );
                }
                else {
                    modelName = modelPath;
                }

                // numOfCorrectModels is the next free slot. It advances only when a model is
                // shown, so a failing path leaves no gap.
                UITexture texture_RecentCreation = m_Texutre_RecentCreation[ numOfCorrectModels ];
                Texture thumbnailTexture = GetThumbnailFromModelFile( modelPath, texture_RecentCreation.width );
                if( thumbnailTexture != null ) {
                    texture_RecentCreation.mainTexture = thumbnailTexture;
                    texture_RecentCreation.color = Color.white;
                    m_GameObject_RecentCreationNoPreview[ numOfCorrectModels ].SetActive( false );
                }
                else {
                    texture_RecentCreation.mainTexture = null;
                    m_GameObject_RecentCreationNoPreview[ numOfCorrectModels ].SetActive( true );
                }
                m_UILabel_RecentCreationFileName[ numOfCorrectModels ].text = modelName;

                m_UILabel_RecentCreationInfo[ numOfCorrectModels ].text = GetInfo( modelPath );
                m_UILabel_RecentCreationInfo[ numOfCorrectModels ].gameObject.SetActive( true );

                UIEventListener eventListener = m_EventListener_RecentCreation[ numOfCorrectModels ];
                if( eventListener != null ) {
                    eventListener.enabled = true;
                    // modelPath is declared inside the loop, so each lambda captures its own path.
                    // The handlers are assigned rather than added, replacing those from the
                    // previous refresh.
                    eventListener.onClick = ( obj ) => OnClickRecentCreation( modelPath );

                    var hoverItem = m_GameObject_RecentCreationHover[ numOfCorrectModels ];
                    eventListener.onHover = ( obj, value ) => hoverItem.SetActive( value );
                }

                ++numOfCorrectModels;
            }
            catch( Exception e ) {
                Debug.LogException( e );
                invalidModelPathList.Add( modelPath );
                continue;
            }

            if( numOfCorrectModels == maxNumOfModels ) {
                break;
            }
        }
        // clear rest component which has no model to show
        for( int i = numOfCorrectModels; i < m_UILabel_RecentCreationFileName.Count; ++i ) {
            if( m_EventListener_RecentCreation.Count > i ) {
                UIEventListener eventListener = m_EventListener_RecentCreation[ i ];
                if( eventListener != null ) {
                    eventListener.onClick = null;
                    eventListener.onHover = null;
                }
            }

            // An unused slot shows the no-preview placeholder with empty labels, and its disabled
            // listener no longer reacts to clicks.
            m_GameObject_RecentCreationNoPreview[ i ].SetActive( true );
            m_UILabel_RecentCreationFileName[ i ].text = string.Empty;
            m_UILabel_RecentCreationInfo[ i ].text = string.Empty;
            m_Texutre_RecentCreation[ i ].mainTexture = null;
            m_UILabel_RecentCreationInfo[ i ].gameObject.SetActive( false );
            m_EventListener_RecentCreation[ i ].enabled = false;
        }

        // Navigation is refreshed only when this pass queued failed paths; those paths are removed
        // from the list right after.
        if( invalidModelPathList.Count > 0 && HomeScreen_RecentCreations_Navigation.Current != null ) {
            HomeScreen_RecentCreations_Navigation.Current.UpdateButtonsState();
        }
        foreach( var invalidModelPath in invalidModelPathList ) {
            recentlyOpenedModels.RemoveModel( invalidModelPath );
        }
        invalidModelPathList.Clear();
    }

    private void HandleClickNew() {
        BLStudio.Instance.newEmptyModel();
        HomeScreen.Current.HandleClose( false );
    }

    private void InitEventHandler() {
        EventDelegate.Add( m_Button_New.onClick, HandleClickNew );
        // Subscribes to the static page-change event; OnDestroy removes the handler so no
        // destroyed instance is called.
        HomeScreen_RecentCreations_Navigation.onChanged += UpdateRecentCreations;
    }

    void Start() {
        InitComponents();
        InitEventHandler();
    }

    void OnDestroy() {
        HomeScreen_RecentCreations_Navigation.onChanged -= UpdateRecentCreations;
    }
}
