/*
 * Loads three "don't show" dialog flags, plus one "copied" flag per finished contest, from a
 * KeyValuePreferences store named "ContestConfig". Each contest flag is keyed by the first line of
 * a file in the contest palette directory, and at construction only keys starting with "#" are
 * loaded. The dialog setters write to the store only when the value actually changes. flush writes
 * every cached value back.
 */
using UnityEngine;
using System.Collections.Generic;

public class ContestConfig : KeyValuePreferences
{
	public Dictionary<string,bool> m_FinishedContestCopied = new Dictionary<string, bool>();
	private bool m_DontShowADPDialog;
	private bool m_DontShowADPFilterDialog;
	private bool m_DontShowADPCrowdFundingDialog;
		
	enum ContestConfigT
	{
		DontShowADPDialog,
		DontShowADPFilterDialog,
		DontShowADPCrowdFundingDialog,
	}
	
	public ContestConfig():base("ContestConfig")
	{
		m_DontShowADPDialog = GetPlayerPrefBool(ContestConfigT.DontShowADPDialog.ToString(), false);
		m_DontShowADPFilterDialog = GetPlayerPrefBool(ContestConfigT.DontShowADPFilterDialog.ToString(), false);
		m_DontShowADPCrowdFundingDialog = GetPlayerPrefBool(ContestConfigT.DontShowADPCrowdFundingDialog.ToString(), false);
		
		string[] contestFiles = System.IO.Directory.GetFiles( StudioPathInfoManager.ContestPaletteDirectory );
		foreach(var file in contestFiles)
		{
			// Opens each file to read its first line; an empty file yields null and is skipped.
			string key = KeyFromFinishedContest(file);
			if ( key != null && key.StartsWith("#") )
				m_FinishedContestCopied[key] = GetPlayerPrefBool(key, false);
		}
	}
	
	public bool DontShowADPDialog
	{
		get { return m_DontShowADPDialog; }
		set
		{
			if ( m_DontShowADPDialog == value )
				return;
			m_DontShowADPDialog = value;
			SetPlayerPrefBool(ContestConfigT.DontShowADPDialog.ToString(), value);
		}
	}
	
	public bool DontShowADPFilterDialog
	{
		get { return m_DontShowADPFilterDialog; }
		set
		{
			if ( m_DontShowADPFilterDialog == value )
				return;
			m_DontShowADPFilterDialog = value;
			SetPlayerPrefBool(ContestConfigT.DontShowADPFilterDialog.ToString(), value);
		}
	}
    public bool DontShowADPCrowdFundingDialog
    {
        get { return m_DontShowADPCrowdFundingDialog; }
        set
        {
            if (m_DontShowADPCrowdFundingDialog == value)
                return;
            m_DontShowADPCrowdFundingDialog = value;
            SetPlayerPrefBool(ContestConfigT.DontShowADPCrowdFundingDialog.ToString(), value);
        }
    }

	public bool IsFinishedContestCopied(string palettePath)
	{
		// The dictionary indexer throws KeyNotFoundException if this path's first line was not
		// loaded at construction, for example because it lacks the "#" prefix. The file is also
		// reopened on every call.
		return m_FinishedContestCopied[KeyFromFinishedContest(palettePath)];
	}
	
	public void SetFinishedContestCopied(string palettePath, bool value)
	{
		string key = KeyFromFinishedContest(palettePath);
		// Setting adds the key if it is missing, with no "#" check, and writes it to the store
		// straight away.
		m_FinishedContestCopied[key] = value;
		SetPlayerPrefBool(key, value);
	}
	
	private string KeyFromFinishedContest(string path)
	{
		string key = string.Empty;
		using( var sr = new System.IO.StreamReader(path) )
		{
			key = sr.ReadLine();
		}
		return key;
	}

	public void flush()
	{
		SetPlayerPrefBool(ContestConfigT.DontShowADPDialog.ToString(), m_DontShowADPDialog);
		SetPlayerPrefBool(ContestConfigT.DontShowADPFilterDialog.ToString(), m_DontShowADPFilterDialog);
		SetPlayerPrefBool(ContestConfigT.DontShowADPCrowdFundingDialog.ToString(), m_DontShowADPCrowdFundingDialog);
		
		foreach(var kv in m_FinishedContestCopied)
		{
			SetPlayerPrefBool(kv.Key, kv.Value);
		}
	}
}
