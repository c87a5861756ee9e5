/*
 * Snapshot of one folder for a file browser: its name, its own path and its parent path, arrays of
 * regular and special items, and an exceptionError text. Sizes are kept in bytes and modified
 * dates as text.
 */
using Newtonsoft.Json.Linq;

namespace QUALANIX.Models
{
public class BrowseredFolder 
{
	public string curDirName {get;set;}
	public string curFullPath {get;set;}
	public string parentFullPath {get;set;}
	public BrowseredItem[] Items {get;set;}
    public BrowseredItem[] SpecialItems { get; set; }
    public string exceptionError { get; set; }
}

public class BrowseredItem
{
	public string ItemName {get;set;}
	public string ItemFullPath {get;set;}
	public string ItemType {get;set;}
	public string ItemExtension {get;set;}
	public long FileSizeInBytes {get;set;}
	public string DateModified {get;set;}
}
}
