/*
 * Keeps the revision history of one entry as parallel string arrays keyed by a (timestamp, owner)
 * pair, and renders single revisions and line diffs of two revisions into HTML templates.
 * GetIndexByKey finds a revision or appends a blank one to every array, and then
 * RebuildIndexOrderList re-sorts m_index_order_list so the "current" getters can read the newest
 * revision from its last slot. Approver and editor lists are space-separated handle strings per
 * revision. Add and delete calls first pass a notify sequence through UpdateRecentApproveNotify or
 * UpdateRecentEditNotify, which refuse a sequence that is not newer than the stored one.
 * GetContentHtml and GetContentDiffHtml collect key/value pairs, and MakeHTMLFromTemplate
 * substitutes them into a template file read from the style directory.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;

public class SSDContent : IDisposable
{
	/// <summary>
	/// Number of revisions held; each parallel array has exactly this many slots, grown one at a
	/// time by GetIndexByKey.
	/// </summary>
	private int m_length;
	/// <summary>
	/// Directory holding the HTML templates and CSS files; file names are joined to it with the
	/// platform directory separator.
	/// </summary>
	private string m_style_dir;

	/// <summary>
	/// Revision indexes sorted ascending by timestamp, then by owner, so the last element is the
	/// newest revision; rebuilt after every append.
	/// </summary>
	private int[] m_index_order_list;

	// present members.
	private string m_id;
	/// <summary>
	/// All m_*_list arrays share one revision index. Timestamps are compared as strings, and
	/// GetHistoryNameByIndex needs at least 14 characters.
	/// </summary>
	private string[] m_timestamp_list;
	private string[] m_owner_list;
	private string[] m_name_list;
	private string[] m_body_list;
	/// <summary>
	/// Space-separated handles, "" when the revision has none; the same layout holds for
	/// m_editor_list.
	/// </summary>
	private string[] m_approver_list;
	private string[] m_editor_list;

	/// <summary>
	/// Per revision, space-separated "handle@seq" entries. Sequences are compared with string
	/// CompareTo, not as numbers, so "9" orders after "10".
	/// </summary>
	private string[] m_recent_approve_notify_seq_list;
	private string[] m_recent_edit_notify_seq_list;

	// constructor.
	public SSDContent(string style_dir)
	{
		// The arrays stay null until the first GetIndexByKey call; Array.Resize accepts a null
		// reference and creates them.
		m_id = "";
		m_length = 0;
		m_style_dir = style_dir;
	}

	#region		// primitive functions
	// get current name.
	public override string ToString()
	{
		// Requires at least one revision, because GetCurrentName indexes with -1 on an empty
		// history.
		return this.GetCurrentName();
	}

	/// <summary>
	/// Builds "ab/cd ef:gh:ij(owner)" from timestamp characters 4–13 in pairs. An out-of-range idx
	/// yields "?", and a timestamp shorter than 14 characters makes Substring throw.
	/// </summary>
	public string GetHistoryNameByIndex(int idx)
	{
		if ((0 <= idx) && (idx < this.m_length)) {
			return this.m_timestamp_list[idx].Substring(4, 2)
				+ "/"
				+ this.m_timestamp_list[idx].Substring(6, 2)
				+ " "
				+ this.m_timestamp_list[idx].Substring(8, 2)
				+ ":"
				+ this.m_timestamp_list[idx].Substring(10, 2)
				+ ":"
				+ this.m_timestamp_list[idx].Substring(12, 2)
				+ "("
				+ this.m_owner_list[idx]
				+ ")";
		}
		return "?";
	}

	// convert html special character to html token.
	public string GetHtmlSafetyString(string src)
	{
		string result;

		// '&' is replaced first so that the entities added by later steps are not escaped a second
		// time. None of these patterns contain regex metacharacters, so each one matches
		// literally.
		result = Regex.Replace(src, "&", "&amp;");
		result = Regex.Replace(result, "\"", "&quot;");
		result = Regex.Replace(result, "<", "&lt;");
		result = Regex.Replace(result, ">", "&gt;");
		// Spaces become &nbsp;, so the result is meant for displayed text, not for values that
		// must keep their exact spelling.
		result = Regex.Replace(result, " ", "&nbsp;");
		result = Regex.Replace(result, "@", "&#64;");
		result = Regex.Replace(result, "'", "&#39;");

		return result;
	}

	// encode html markup characters of text placed into html text or attribute.
	private string EncodeHtmlText(string src)
	{
		// A null input gives "" rather than throwing.
		if (src == null) {
			return "";
		}
		// Unlike GetHtmlSafetyString, spaces and '@' stay as they are. This is used for ids,
		// handles and link targets, where &nbsp; would change the value.
		return src.Replace("&", "&amp;")
			.Replace("<", "&lt;")
			.Replace(">", "&gt;")
			.Replace("\"", "&quot;")
			.Replace("'", "&#39;");
	}
	#endregion	// primitive functions

	#region		// logic functions
	// setup environment.
	public void Initialize(string id)
	{
		// Only sets the id. Revisions come into existence through GetIndexByKey.
		this.m_id = id;
	}

	// set name.
	public void SetName(string name, string timestamp, string owner)
	{
		// GetIndexByKey appends a new revision when the key is unknown, so this also creates
		// revisions.
		int idx = this.GetIndexByKey(timestamp, owner);

		this.m_name_list[idx] = name;
	}

	// set body.
	public void SetBody(string body, string timestamp, string owner)
	{
		int idx = this.GetIndexByKey(timestamp, owner);

		this.m_body_list[idx] = body;
	}

	// regist approver.
	public bool AddApprover(string approver, string timestamp, string owner, string notify_seq)
	{
		// Flow: check and record the sequence, return early if already listed, remove the handle
		// from every revision, then append it to this one.
		int idx;
		bool result = true;

		Trace.WriteLine("->AddApprover(" + this.m_id
				+ "@"
				+ timestamp + ":" + owner
				+ "@" + approver
				+ "@" + notify_seq
				+ ")");

		// update notify_seq.
		if (!this.UpdateRecentApproveNotify(approver, timestamp, owner, notify_seq)) {
			// The stored sequence for this approver on this revision is equal or newer, so nothing
			// changes.
			Trace.WriteLine("<-AddApprover::(false)");
			return false;
		}
		// check.
		if (this.IsApprover(approver, timestamp, owner) == result) {
			// Already listed; the sequence was still recorded above.
			Trace.WriteLine("<-AddApprover::(true)");
			return true;
		}

		// clear not approver list.
		this.ClearApproverFromAllVersion(approver, notify_seq);
		
		// add.
		idx = this.GetIndexByKey(timestamp, owner);
		// The handle was just removed from all revisions, so after this append it appears in the
		// approver list of this revision only. A space separates it only when the list is already
		// non-empty.
		if (this.m_approver_list[idx] != "") {
			this.m_approver_list[idx] = this.m_approver_list[idx] + " ";
		}
		this.m_approver_list[idx] = this.m_approver_list[idx] + approver;

		Trace.WriteLine("<-AddApprover::(" + this.m_approver_list[idx] + ")");
		return true;
	}

	/// <summary>
	/// Removes every occurrence of the handle from one revision's approver list, but only when the
	/// notify sequence is newer than the stored one.
	/// </summary>
	public void DelApprover(string approver, string timestamp, string owner, string notify_seq)
	{
		int i;
		int idx;
		string[] tmp;
		string approver_list;

		Trace.WriteLine("->DelApprover(" + approver
				+ "@" + timestamp + ":" + owner
				+ "@" + notify_seq
				+ ")");

		// update notify_seq.
		if (!this.UpdateRecentApproveNotify(approver, timestamp, owner, notify_seq)){
			Trace.WriteLine("<-DelApprover");
			return;
		}

		// The sequence update already ran GetIndexByKey, so the revision exists here.
		idx = this.GetIndexByKey(timestamp, owner);
		approver_list = "";
		// Splitting "" gives one empty element, which is appended as "" and leaves the list empty.
		tmp = this.m_approver_list[idx].Split(new char[]{' '});
		for (i = 0; i < tmp.Length; i++) {
			if (approver != tmp[i]) {
				if (approver_list != "") {
					approver_list = approver_list + " ";
				}
				approver_list = approver_list + tmp[i];
			}
		}
		this.m_approver_list[idx] = approver_list;

		Trace.WriteLine("<-DelApprover(" + this.m_approver_list[idx] + ")");
	}

	// set editor.
	public void SetEditorList(string editor_list, string timestamp, string owner)
	{
		int idx = this.GetIndexByKey(timestamp, owner);

		this.m_editor_list[idx] = editor_list;
	}

	// regist editor.
	public void AddEditor(string editor, string timestamp, string owner, string notify_seq)
	{
		int idx;

		// The sequence check happens before the append. A handle already in the list is not
		// added again, though its newer sequence stays recorded.
		if (!this.UpdateRecentEditNotify(editor, timestamp, owner, notify_seq)) {
			return;
		}
		if (this.IsEditor(editor, timestamp, owner)) {
			return;
		}
		// Joins with a single space, keeping the same format that IsEditor and DelEditor split on.
		idx = this.GetIndexByKey(timestamp, owner);
		if (this.m_editor_list[idx] != "") {
			this.m_editor_list[idx] = this.m_editor_list[idx] + " ";
		}
		this.m_editor_list[idx] = this.m_editor_list[idx] + editor;
	}

	// del editor.
	public void DelEditor(string editor, string timestamp, string owner, string notify_seq)
	{
		// Mirror of DelApprover for editors: sequence gate first, then every matching handle is
		// dropped from this revision.
		int i;
		int idx;
		string[] tmp;
		string editor_list;

		Trace.WriteLine("->DelEditor(" + editor
				+ "@" + timestamp + "@" + owner
				+ "@" + notify_seq
				+ ")");

		// update notify_seq.
		if (!this.UpdateRecentEditNotify(editor, timestamp, owner, notify_seq)){
			Trace.WriteLine("<-DelEditor");
			return;
		}
		idx = this.GetIndexByKey(timestamp, owner);
		editor_list = "";
		// Rebuilds the list without the handle; duplicates are all removed and the remaining order
		// is kept.
		tmp = this.m_editor_list[idx].Split(new char[]{' '});
		for (i = 0; i < tmp.Length; i++) {
			if (editor != tmp[i]) {
				if (editor_list != "") {
					editor_list = editor_list + " ";
				}
				editor_list = editor_list + tmp[i];
			}
		}
		this.m_editor_list[idx] = editor_list;

		Trace.WriteLine("<-DelEditor(" + this.m_editor_list[idx] + ")");
	}

	// del approver from all versions.
	public void ClearApproverFromAllVersion(string approver, string notify_seq)
	{
		// Scans every revision and rewrites only the lists that contained the handle; notify_seq
		// is used only in the trace line.
		int 	i;
		Boolean upflg = true;

		Trace.WriteLine("->ClearApproverFromAllVersion(" + approver + "@" + notify_seq + ")");

		for (i = 0; i < this.m_approver_list.Length; i++) {
			// parse.
			int j;
			String[] approver_list = this.m_approver_list[i].Split(new char[]{' '});
			String approver_list_new = "";

			Boolean delflg = false;

			for (j = 0; j < approver_list.Length; j++) {
				// does not append if become a target.
				if (approver_list[j] == approver) {
					delflg = true;
				} else {
					if (approver_list_new != "") {
						approver_list_new = approver_list_new + " ";
					}
					approver_list_new = approver_list_new + approver_list[j];
				}

			}
			// Lists without the handle are left untouched, so their exact spacing is preserved.
			if (delflg == upflg) {
				this.m_approver_list[i] = approver_list_new;
			}
		}
		Trace.WriteLine("<-ClearApproverFromAllVersion");
	}

	// get approve status.
	public string GetApproveStatusString(int idx, String member_list, String my_handle )
	{
		// For each member, searches the approver list. The result is "all" when every member is
		// found, otherwise "me_other", "me", "other" or "none" depending on whether my_handle and
		// other members were found. Example: members "a b c", approvers "a b", my_handle "a" gives
		// "me_other".
		int i;
		String result = "none";
		string[] approver;
		int		i_;
		String[] member = member_list.Split(new char[]{' '});
		bool        me_flg = false;
		bool		other_flg = false;
		bool		all_flg = true;
		bool		upflg = true; 

		Trace.WriteLine("->GetApproveStatusString(" + idx + "@" +  member_list + "@" + my_handle + ")");

		// When member_list and the approver list are both "", each split yields [""], the empty
		// strings match, and the result is "all".
		approver = this.m_approver_list[idx].Split(new char[]{' '});
		for (i_ = 0; i_ < member.Length; i_++) {
			for (i = 0; i < approver.Length; i++) {
				if (member[i_] == approver[i]) {
					break;
				}
			}
			// The inner loop leaves i below approver.Length only on a match, so this tests whether
			// the member was found.
			if (i != approver.Length) {
				if (approver[i] == my_handle) {
					me_flg = true;
				} else {
					other_flg = true;
				}
			} else {
				all_flg = false;
			}
		}
		if ( all_flg == upflg ) {
			result = "all";
		} else if ( me_flg == upflg ) {
			if ( other_flg == upflg ) {
				result = "me_other";
			} else {
				result = "me";
			}
		} else if ( other_flg == upflg ) {
			result = "other";
		}

		Trace.WriteLine("<-GetApproveStatusString(" + result + ")");
		return result;
	}

	// get ID.
	public string GetID()
	{
		return this.m_id;
	}

	// get name.
	public string GetName(int idx)
	{
		return this.m_name_list[idx];
	}

	// get current name shown at title bar.
	public string GetCurrentName()
	{
		// Newest revision = last slot of the sorted order list. Call only when at least one
		// revision exists; otherwise index -1 is used.
		int idx;
		int prev_rev_len = this.m_length;

		if (prev_rev_len == 0) {
			idx = -1;
		} else {
			idx = this.m_index_order_list[prev_rev_len - 1];
		}

		return this.m_name_list[idx];
	}

	// get diff markup of body.
	public string GetBodyDiff(int idx_0, int idx_1, string color_0, string color_1)
	{
		// Greedy line diff. Lines only in idx_0 get "+" and color_0, lines only in idx_1 get "-"
		// and color_1, and equal lines get a leading space. Example: body_0 "a\nx\nb" and body_1
		// "a\nb" give " a", "+x", " b".
		string body_0;
		string body_1;

		string[] body_0_ary = new string[0];
		string[] body_1_ary = new string[0];
		string result;

		int		pos_0;
		int		nextpos_0;
		int		pos_1;
		int		nextpos_1;

		int		p_0;
		int		q_0;
		int		r_0;

		int		p_1;
		int		q_1;
		int		r_1;

		int		i;

		Trace.WriteLine("->GetBodyDiff(" + idx_0 + "@" + idx_1 + "@" + color_0 + "@" + color_1 + ")");

		// Bodies are escaped before the lines are compared; '\n' and '\r' are untouched by
		// escaping, so splitting still works.
		body_0 = this.m_body_list[idx_0];
		// Bodies are escaped before splitting, so the diff output is already HTML-escaped. Spaces
		// become &nbsp; and '@' becomes &#64;.
		body_0 = this.GetHtmlSafetyString(body_0);
		body_1 = this.m_body_list[idx_1];
		body_1 = this.GetHtmlSafetyString(body_1);

		// devide body by \n.
		result = "";

		pos_0 = 0;
		i = 0;
		// An empty body gives zero lines, and a trailing '\n' adds no empty final line. TrimEnd
		// removes the '\r' of CRLF endings.
		while (pos_0 < body_0.Length) {
			nextpos_0 = body_0.IndexOf('\n', pos_0);
			Array.Resize<string>(ref body_0_ary, i + 1);
			if (nextpos_0 == -1) {
				body_0_ary[i] = body_0.Substring(pos_0);
			} else {
				body_0_ary[i] = body_0.Substring(pos_0, nextpos_0 - pos_0).TrimEnd('\r');
			}
			i++;
			if (nextpos_0 == -1) {
				break;
			}
			pos_0 = nextpos_0 + 1;
		}

		pos_1 = 0;
		i = 0;
		while (pos_1 < body_1.Length) {
			nextpos_1 = body_1.IndexOf('\n', pos_1);
			Array.Resize<string>(ref body_1_ary, i + 1);
			if (nextpos_1 == -1) {
				body_1_ary[i] = body_1.Substring(pos_1);
			} else {
				body_1_ary[i] = body_1.Substring(pos_1, nextpos_1 - pos_1).TrimEnd('\r');
			}
			i++;
			if (nextpos_1 == -1) {
				break;
			}
			pos_1 = nextpos_1 + 1;
		}

		// merge body.
		p_0 = 0;		// front.
		p_1 = 0;
		while (true) {
			// Once body_0 is used up, each remaining body_1 line is emitted as removed.
			if (p_0 >= body_0_ary.Length) {
				// reduce all lines of body_1.
				if (p_1 >= body_1_ary.Length) {
					break;
				} else {
					result = result + "<font color=\"" + color_1 + "\">" + "-" + body_1_ary[p_1] + "</font>" + "\n";
					p_1++;
				}
			} else if (p_1 >= body_1_ary.Length) {
				// add all lines of body_0.
				result = result + "<font color=\"" + color_0 + "\">" + "+" + body_0_ary[p_0] + "</font>" + "\n";
				p_0++;
			} else if (body_0_ary[p_0] == body_1_ary[p_1]) {
				// continue line.
				result = result + " " + body_0_ary[p_0] + "\n";
				p_0++;
				p_1++;
			} else {
				// head is different.
				// search portion that match perfect.
				// look for a match at the rear.
				q_0 = p_0;
				while (q_0 < body_0_ary.Length) {
					if (body_0_ary[q_0] == body_1_ary[p_1]) {
						break;
					}
					q_0++;
				}
				q_1 = p_1;
				while (q_1 < body_1_ary.Length) {
					if (body_1_ary[q_1] == body_0_ary[p_0]) {
						break;
					}
					q_1++;
				}
				// Both heads occur further on in the other body. The side with the shorter run
				// before the match is emitted, and its pointer jumps to the matching line, so the
				// next pass sees equal heads.
				if ((q_0 < body_0_ary.Length) && (q_1 < body_1_ary.Length)) {
					// both side is remaining.
					r_0 = (q_0 - p_0);
					r_1 = (q_1 - p_1);
					// A tie favours emitting body_1 lines as "-".
					if (r_0 >= r_1) {
						// delete lines of body_1.
						r_1 = p_1;
						while (r_1 < q_1) {
							result = result + "<font color=\"" + color_1 + "\">" + "-" + body_1_ary[r_1] + "</font>" + "\n";
							r_1++;
						}

						// search matched line.
						p_1 = q_1;
					} else {
						// add lines of body_0.
						r_0 = p_0;
						while (r_0 < q_0) {
							result = result + "<font color=\"" + color_0 + "\">" + "+" + body_0_ary[r_0] + "</font>" + "\n";
							r_0++;
						}

						// search matched line.
						p_0 = q_0;
					}
				} else {
					// either one has showed all.
					if (q_1 >= body_1_ary.Length) {
						// all lines of body_0 are different.
						result = result + "<font color=\"" + color_0 + "\">" + "+" + body_0_ary[p_0] + "</font>" + "\n";
						p_0++;
					}
					// In this branch at least one head never appears in the other body, so at
					// least one pointer advances and the loop ends. When neither appears, one "+"
					// and one "-" line are emitted in the same pass.
					if (q_0 >= body_0_ary.Length) {
						// all lines of body_1 are different.
						result = result + "<font color=\"" + color_1 + "\">" + "-" + body_1_ary[p_1] + "</font>" + "\n";
						p_1++;
					}
				}
			}
		}
		Trace.WriteLine("<-GetBodyDiff(" + result + ")");

		return result;
	}

	// get body.
	public string GetBody(int idx)
	{
		return this.m_body_list[idx];
	}

	// get current body shown at title bar.
	public string GetCurrentBody()
	{
		// Same newest-revision rule as GetCurrentName; needs a non-empty history.
		int idx;
		int prev_rev_len = this.m_length;

		if (prev_rev_len == 0) {
			idx = -1;
		} else {
			idx = this.m_index_order_list[prev_rev_len - 1];
		}

		return this.m_body_list[idx];
	}

	// get owner.
	public string GetOwner(int idx)
	{
		return this.m_owner_list[idx];
	}

	// get current owner shown at title bar.
	public string GetCurrentOwner()
	{
		// Same newest-revision rule as GetCurrentName.
		int idx;
		int prev_rev_len = this.m_length;

		if (prev_rev_len == 0) {
			idx = -1;
		} else {
			idx = this.m_index_order_list[prev_rev_len - 1];
		}

		return this.m_owner_list[idx];
	}

	// get timestamp.
	public string GetTimestamp(int idx)
	{
		return this.m_timestamp_list[idx];
	}

	// get current timestamp shown at title bar.
	public string GetCurrentTimestamp()
	{
		// Same newest-revision rule as GetCurrentName.
		int idx;
		int prev_rev_len = this.m_length;

		if (prev_rev_len == 0) {
			idx = -1;
		} else {
			idx = this.m_index_order_list[prev_rev_len - 1];
		}

		return this.m_timestamp_list[idx];
	}


	// get approver.
	public string GetApproverList(int idx)
	{
		return this.m_approver_list[idx];
	}

	// get current set of approver.
	public string GetCurrentApproverList()
	{
		// Same newest-revision rule as GetCurrentName.
		int idx;
		int prev_rev_len = this.m_length;

		if (prev_rev_len == 0) {
			idx = -1;
		} else {
			idx = this.m_index_order_list[prev_rev_len - 1];
		}

		return this.m_approver_list[idx];
	}

	// 対象の名前がApproverの一覧に含まれているかどうか
	public Boolean IsApprover(string approver, string timestamp, string owner)
	{
		// Looks up by key through GetIndexByKey, so asking about an unknown (timestamp, owner)
		// appends an empty revision.
		int i;
		int idx;

		string[] tmp;

		idx = this.GetIndexByKey(timestamp, owner);

		tmp = this.m_approver_list[idx].Split(new char[]{' '});
		for (i = 0; i < tmp.Length; i++) {
			if (approver == tmp[i]) {
				return true;
			}
		}

		return false;
	}

	// get editor.
	public string GetEditorList(int idx)
	{
		return this.m_editor_list[idx];
	}

	// get current set of editor.
	public string GetCurrentEditorList()
	{
		// Same newest-revision rule as GetCurrentName.
		int idx;
		int prev_rev_len = this.m_length;

		if (prev_rev_len == 0) {
			idx = -1;
		} else {
			idx = this.m_index_order_list[prev_rev_len - 1];
		}
		return this.m_editor_list[idx];
	}

	// 対象の名前がEditorの一覧に含まれているかどうか
	public Boolean IsEditor(string editor, string timestamp, string owner)
	{
		// Like IsApprover, this creates the revision when the key is unknown.
		int i;
		int idx;

		string[] tmp;

		idx = GetIndexByKey(timestamp, owner);

		tmp = this.m_editor_list[idx].Split(new char[]{' '});
		for (i = 0; i < tmp.Length; i++) {
			if (editor == tmp[i]) {
				return true;
			}
		}

		return false;
	}

	// get prev_rev_idx.
	public int GetCurrentIndex()
	{
		// Unlike the other current getters, this one returns -1 for an empty history instead of
		// indexing.
		int prev_rev_len;

		prev_rev_len = this.m_length;

		if (prev_rev_len == 0)
			return -1;

		return this.m_index_order_list[prev_rev_len - 1];
	}

	// get index already approved.
	public int GetApprovedIndex(string current_handle )
	{
				// Walks revisions oldest to newest through the order list and returns the raw
				// array index of the first one listing the handle, or -1 if none does.
				int	i_,i;
		String[]	a;
		int			p;

		int len = this.m_length;

		if ( len > 0 ) {
			for ( i_ = 0; i_ < this.m_length; i_++ ) {
				p = this.m_index_order_list[i_];
				a = this.m_approver_list[p].Split(new char[]{' '});
				for ( i = 0; i < a.Length; i++ ) {
					if ( a[i] == current_handle ) {
						return p;
					}
				}
			}
		}
		return -1;
	}

	// get record count.
	public int GetLength()
	{
		return this.m_length;
	}

	// get rev_idx by key.
	public int GetIndexByKey(string timestamp, string owner)
	{
		// Linear search. When no match is found, i ends equal to the old m_length, which becomes
		// the index of the appended revision, so the same i is returned either way.
		int i;

		for (i = 0; i < this.m_length; i++) {
			if ((this.m_timestamp_list[i] == timestamp) &&
				(this.m_owner_list[i] == owner)) {
				break;
			}
		}

		// if element was not found, make it.
		if (i == this.m_length) {
			// Every parallel array is grown together to keep one index per revision across all of
			// them.
			Array.Resize<string>(ref this.m_name_list, this.m_length + 1);
			Array.Resize<string>(ref this.m_owner_list, this.m_length + 1);
			Array.Resize<string>(ref this.m_body_list, this.m_length + 1);
			Array.Resize<string>(ref this.m_timestamp_list, this.m_length + 1);
			Array.Resize<string>(ref this.m_approver_list, this.m_length + 1);
			Array.Resize<string>(ref this.m_editor_list, this.m_length + 1);

			Array.Resize<string>(ref this.m_recent_approve_notify_seq_list, this.m_length + 1);
			Array.Resize<string>(ref this.m_recent_edit_notify_seq_list, this.m_length + 1);

			this.m_timestamp_list[this.m_length] = timestamp;
			this.m_owner_list[this.m_length] = owner;
			this.m_name_list[this.m_length] = "";
			this.m_body_list[this.m_length] = "";
			this.m_approver_list[this.m_length] = "";
			this.m_editor_list[this.m_length] = "";

			this.m_recent_approve_notify_seq_list[this.m_length] = "";
			this.m_recent_edit_notify_seq_list[this.m_length] = "";

			this.m_length++;

			// Runs after m_length++ so the sort covers the new revision.
			this.RebuildIndexOrderList();
		}

		return i;
	}

	// get rev_idx by key.
	public int GetIndexByKey2(string timestamp, string owner)
	{
		// Read-only lookup: returns -1 instead of creating a revision.
		int i;
		for (i = 0; i < this.m_length; i++) {
			if ((this.m_timestamp_list[i] == timestamp) &&
				(this.m_owner_list[i] == owner)) {
				return i;
			}
		}
		return -1;
	}

	// get approve state flag string.
	public string GetApproveStateFlagString(int idx, String current_handle)
	{
		// "m_" when the list is exactly the handle, "mo" when it contains the handle among others,
		// "_o" when it lists only others, "__" when empty. An empty handle with an empty list
		// gives "m_".
		string result;
		if (this.m_approver_list[idx] == current_handle) {
			result = "m_";
		} else if (this.m_approver_list[idx] != "") {
			if (this.IsApproveIndex(current_handle, idx)) {
				result = "mo";
			} else {
				result = "_o";
			}
		} else {
			result = "__";
		}
		return result;
	}

	/// <summary>
	/// Fills eight keys for two revisions and renders the template; either index out of range
	/// yields "". The handle and name arrays are not read here.
	/// </summary>
	public string GetContentDiffHtml(int idx_0, int idx_1, string color_0, string color_1, string tmpl_filename, string[] user_handle_dic, string[] user_name_dic)
	{
		string[] key_ary = null;
		string[] val_ary = null;

		string tmpl_full_path;

		Trace.WriteLine("->GetContentDiffHtml(" + idx_0 + "@" + idx_1 + "@" + color_0 + "@" + color_1 + "@" + tmpl_filename + ")");

		if (idx_0 < 0 || this.m_length <= idx_0
			|| idx_1 < 0 || this.m_length <= idx_1
		) {
			Trace.WriteLine("<-GetContentDiffHtml(\"\")");
			return "";
		}

		// Keys and values grow in step, so keys[i] always pairs with vals[i] for
		// MakeHTMLFromTemplate.
		Array.Resize<string>(ref key_ary, 1);
		Array.Resize<string>(ref val_ary, 1);
		key_ary[0] = "ID";
		val_ary[0] = this.EncodeHtmlText(this.m_id);

		Array.Resize<string>(ref key_ary, 2);
		Array.Resize<string>(ref val_ary, 2);
		key_ary[1] = "NAME_0";
		val_ary[1] = this.GetHtmlSafetyString(this.m_name_list[idx_0]);

		Array.Resize<string>(ref key_ary, 3);
		Array.Resize<string>(ref val_ary, 3);
		key_ary[2] = "NAME_1";
		val_ary[2] = this.GetHtmlSafetyString(this.m_name_list[idx_1]);

		Array.Resize<string>(ref key_ary, 4);
		Array.Resize<string>(ref val_ary, 4);
		key_ary[3] = "BODY_0";
		val_ary[3] = this.GetHtmlSafetyString(this.m_body_list[idx_0]);

		Array.Resize<string>(ref key_ary, 5);
		Array.Resize<string>(ref val_ary, 5);
		key_ary[4] = "BODY_1";
		val_ary[4] = this.GetHtmlSafetyString(this.m_body_list[idx_1]);

		Array.Resize<string>(ref key_ary, 6);
		Array.Resize<string>(ref val_ary, 6);
		key_ary[5] = "BODY_DIFF";
		// GetBodyDiff escapes the bodies itself, so its output is not encoded again. The color
		// strings are inserted into it as given.
		val_ary[5] = this.GetBodyDiff(idx_0, idx_1, color_0, color_1);

		Array.Resize<string>(ref key_ary, 7);
		Array.Resize<string>(ref val_ary, 7);
		key_ary[6] = "HISTORY_NAME_0";
		val_ary[6] = this.EncodeHtmlText(this.GetHistoryNameByIndex(idx_0));

		Array.Resize<string>(ref key_ary, 8);
		Array.Resize<string>(ref val_ary, 8);
		key_ary[7] = "HISTORY_NAME_1";
		val_ary[7] = this.EncodeHtmlText(this.GetHistoryNameByIndex(idx_1));

		// Template path = style directory + separator + file name.
		tmpl_full_path = this.m_style_dir + Path.DirectorySeparatorChar + tmpl_filename;
		string result = this.MakeHTMLFromTemplate(key_ary, val_ary
						, tmpl_full_path);

		Trace.WriteLine("<-GetContentDiffHtml(...)");
		return result;
	}

	/// <summary>
	/// Renders one revision with its editors, the members who have not approved, the approval count
	/// and status flags.
	/// </summary>
	public string GetContentHtml(int idx, string class_str, string tmpl_filename, String member_list, String my_handle
									, string[] user_handle_dic, string[] user_name_dic
	)
	{
		Boolean up_flg = true;

		// Splitting "" gives one empty member, which takes part in the checks below.
		String[] member = member_list.Split(new char[]{' '});
		String	name;

		string timestamp;
		string owner;

		string[] key_ary = null;
		string[] val_ary = null;
		int		i_, j_;

		string tmpl_full_path;

		Boolean approved_by_me = false;			// true if you approved.
		int		approver_cnt = 0;			// numbers of approving members.

		Trace.WriteLine("->GetContentHtml(" + idx + "@" 
											+ class_str + "@" 
											+ tmpl_filename + "@" 
											+ member_list + "@"
											+ my_handle + "@"
											+ ")");

		if (idx < 0 || this.m_length <= idx) {
			Trace.WriteLine("<-GetContentHtml(\"\")");
			return "";
		}

		// Uses the stored key of an existing revision, so the IsEditor and IsApprover calls below
		// never append a revision.
		timestamp = this.m_timestamp_list[idx];
		owner = this.m_owner_list[idx];

		Array.Resize<string>(ref key_ary, 1);
		Array.Resize<string>(ref val_ary, 1);
		key_ary[0] = "ID";
		val_ary[0] = this.EncodeHtmlText(this.m_id);

		Array.Resize<string>(ref key_ary, 2);
		Array.Resize<string>(ref val_ary, 2);
		key_ary[1] = "NAME";
		val_ary[1] = this.GetHtmlSafetyString(this.GetName(idx));

		Array.Resize<string>(ref key_ary, 3);
		Array.Resize<string>(ref val_ary, 3);
		key_ary[2] = "BODY";
		val_ary[2] = this.GetHtmlSafetyString(this.GetBody(idx));

		Array.Resize<string>(ref key_ary, 4);
		Array.Resize<string>(ref val_ary, 4);
		key_ary[3] = "EDITORS";
		val_ary[3] = "";
		// Each member listed as editor is added, followed by &nbsp;.
		for ( i_ = 0; i_ < member.Length; i_++ ) {
			if (this.IsEditor(member[i_], timestamp, owner) == up_flg) {
				val_ary[3] = val_ary[3] + this.EncodeHtmlText(member[i_]) + "&nbsp;";
			}
		}

		Array.Resize<string>(ref key_ary, 5);
		Array.Resize<string>(ref val_ary, 5);
		key_ary[4] = "NOT_APPROVERS";
		val_ary[4] = "";
		String notappid = "";
		// Members who have not approved, other than my_handle, each get three table cells: two
		// links built from the handle, the display name, and a spacer. Approving members,
		// including my_handle, are counted instead.
		for ( i_ = 0; i_ < member.Length; i_++ ) {
			if (this.IsApprover(member[i_], timestamp, owner) == false) {
				if ( member[i_] != my_handle ) {
					name = member[i_];
					// user_handle_dic and user_name_dic are read as parallel arrays. The handle is
					// kept when it is not found or when its name is "".
					for ( j_ = 0; j_ < user_handle_dic.Length; j_++ ) {
						if ( user_handle_dic[j_] == member[i_] ) {
							if ( user_name_dic[j_] != "" ) {
								name = user_name_dic[j_];
							}
							break;
						}
					}
				 	val_ary[4] += "<td>";
				 	val_ary[4] += "<a href=\"skype:"+ this.EncodeHtmlText(member[i_]) +"?call\">";
				 	val_ary[4] += "<img src=\"CALL.gif\" border=\"0\"/>";
				 	val_ary[4] += "</a>";
				 	val_ary[4] += "<a href=\"skype:"+ this.EncodeHtmlText(member[i_]) +"?chat\">";
				 	val_ary[4] += "<img src=\"CHAT.gif\" border=\"0\" />";
				 	val_ary[4] += "</a>";
				 	val_ary[4] += "</td>";
					val_ary[4] += "<td>";
				   val_ary[4] += this.EncodeHtmlText(name);
					val_ary[4] += "</td>";
					val_ary[4] += "<td>&nbsp;&nbsp;</td>";
				}
				// Collected only for the trace line, and it includes my_handle as well.
				notappid += " " + member[i_];
			} else {
				if ( member[i_] == my_handle ) {
					approved_by_me = true;
				}
				approver_cnt++;

			}
		}
		Trace.WriteLine(" Not Approvers: " + notappid);

		Array.Resize<string>(ref key_ary, 6);
		Array.Resize<string>(ref val_ary, 6);
		key_ary[5] = "APPROVERS_CNT";
		val_ary[5] = approver_cnt.ToString();

		Array.Resize<string>(ref key_ary, 7);
		Array.Resize<string>(ref val_ary, 7);
		key_ary[6] = "CLASS_NAME";
		// The class string is inserted as given.
		val_ary[6] = class_str;

		Array.Resize<string>(ref key_ary, 8);
		Array.Resize<string>(ref val_ary, 8);
		key_ary[7] = "HISTORY_NAME";
		val_ary[7] = this.EncodeHtmlText(this.GetHistoryNameByIndex(idx));

		Array.Resize<string>(ref key_ary, 9);
		Array.Resize<string>(ref val_ary, 9);
		key_ary[8] = "APPROVE_FLAG";
		if (approved_by_me == true) {
			val_ary[8] = "true";
		} else {
			val_ary[8] = "false";
		}

		Array.Resize<string>(ref key_ary, 10);
		Array.Resize<string>(ref val_ary, 10);
		key_ary[9] = "APPROVE_STATUS";
		// Computed from the raw member_list, so the same split and empty-string rules apply as
		// above.
		val_ary[9] = this.GetApproveStatusString(idx, member_list, my_handle );
		
		tmpl_full_path = this.m_style_dir + Path.DirectorySeparatorChar + tmpl_filename;
		string result = this.MakeHTMLFromTemplate(key_ary, val_ary
						, tmpl_full_path);

		Trace.WriteLine("<-GetContentHtml(...)");
		return result;
	}

	// get size.
	public int GetSize()
	{
		return this.m_length;
	}

	public string GetStyle(string style_name)
	{
		string buf;
		StreamReader st;

		// StreamReader without an encoding argument reads UTF-8 and honours a byte order mark.
		st = new StreamReader(this.m_style_dir + Path.DirectorySeparatorChar + style_name + ".css");
		buf = st.ReadToEnd();
		st.Close();

		return buf;
	}

	// notify_seqを含めたUpdateRecentApproveNotify
	public Boolean UpdateRecentApproveNotify(string approver, string notify_seq)
	{
		int i;
		int j;

		string 	buf;
		string[] approve_notify;
		string[] approve_notify2;

		Trace.WriteLine("->UpdateRecentApproveNotify(" + approver + "@" + notify_seq + ")");

		// check approverAndNotify.
		for (i = 0; i < this.m_recent_approve_notify_seq_list.Length; i++) {
			// check if there is an approver.
			approve_notify = this.m_recent_approve_notify_seq_list[i].Split(new char[]{' '});

			for (j = 0; j < approve_notify.Length; j++) {
				approve_notify2 = approve_notify[j].Split(new char[]{'@'});
				
				// Only a strictly larger stored sequence rejects, so an equal sequence passes
				// here, unlike the per-revision overload.
				if ((approve_notify2[0] == approver) && (approve_notify2[1].CompareTo(notify_seq) > 0)) {
					Trace.WriteLine("<-UpdateRecentApproveNotify(false)");
					return false;
				}
			}
		}

		// del old approveAndNotifyList.
		for (i = 0; i < this.m_recent_approve_notify_seq_list.Length; i++) {
			// check if there is an approver.
			approve_notify = this.m_recent_approve_notify_seq_list[i].Split(new char[]{' '});

			buf = "";
			for (j = 0; j < approve_notify.Length; j++) {
				approve_notify2 = approve_notify[j].Split(new char[]{'@'});

				if (buf != "") {
					buf = buf + " ";
				}
				if (approve_notify2[0] != approver) {
					buf = buf + approve_notify[j];
				}
			}

			if (buf != "") {
				buf = buf + " ";
			}
			buf = buf + approver + "@" + notify_seq;
			this.m_recent_approve_notify_seq_list[i] = buf;
		}

		Trace.WriteLine("<-UpdateRecentApproveNotify(true)");
		return true;
	}

	/// <summary>
	/// Per-revision gate. An existing entry with a smaller sequence is replaced in place and true
	/// is returned; an equal or larger one returns false; a missing entry is appended and true is
	/// returned. Example: stored "h@5" with seq "6" gives "h@6" and true, while seq "5" gives
	/// false.
	/// </summary>
	public Boolean UpdateRecentApproveNotify(string approver, string timestamp, string owner, string notify_seq)
	{
		int idx;
		int i;

		string	buf;
		string[] approve_notify;
		string[] approve_notify2 = null;

		Trace.WriteLine("->UpdateRecentApproveNotify(" + approver
														+ "@" + timestamp + "@" + owner
														+ "@" + notify_seq + ")");

		// get approve_notify list.
		idx = this.GetIndexByKey(timestamp, owner);
		approve_notify = this.m_recent_approve_notify_seq_list[idx].Split(new char[]{' '});
		
		// On a match, i stops at the entry and approve_notify2 holds its split parts; otherwise i
		// reaches the array length.
		for (i = 0; i < approve_notify.Length; i++) {
			approve_notify2 = approve_notify[i].Split(new char[]{'@'});
			if (approve_notify2[0] == approver) {
				break;
			}
		}

		// if there is target approver.
		if (i != approve_notify.Length) {
			// Equal sequences are refused, so replaying the same notification changes nothing and
			// the caller stops.
			if (approve_notify2[1].CompareTo(notify_seq) < 0) {
				buf = "";
				for (int j = 0; j < approve_notify.Length; j++) {
					if (buf != "") {
						buf = buf + " ";
					}
					if (j != i) {
						buf = buf + approve_notify[j];
					} else {
						buf = buf + approver + "@" + notify_seq;
					}
				}
				// Rebuilt with the other entries in their original order and single-space
				// separators.
				this.m_recent_approve_notify_seq_list[idx] = buf;

				Trace.WriteLine("<-UpdateRecentApproveNotify(true)");
				return true;
			} else {
				Trace.WriteLine("<-UpdateRecentApproveNotify(false)");
				return false;
			}
		} 


		if (this.m_recent_approve_notify_seq_list[idx] != "") {
			this.m_recent_approve_notify_seq_list[idx] = this.m_recent_approve_notify_seq_list[idx] + " ";
		}
		// if there is no target approver.
		this.m_recent_approve_notify_seq_list[idx] = this.m_recent_approve_notify_seq_list[idx] + approver + "@" + notify_seq;

		Trace.WriteLine("<-UpdateRecentApproveNotify(true)");
		return true;
	}

	// notify_seqを含めたUpdateRecentEditNotify
	public Boolean UpdateRecentEditNotify(string editor, string timestamp, string owner, string notify_seq)
	{
		int idx;
		int i;

		string 	buf;
		string[] edit_notify;
		string[] edit_notify2 = null;

		Trace.WriteLine("->UpdateRecentEditNotify(" + editor
														+ "@" + timestamp + "@" + owner
														+ "@" + notify_seq + ")");
		// get edit_notify list.
		idx = this.GetIndexByKey(timestamp, owner);
		edit_notify = this.m_recent_edit_notify_seq_list[idx].Split(new char[]{' '});
		
		for (i = 0; i < edit_notify.Length; i++) {
			edit_notify2 = edit_notify[i].Split(new char[]{'@'});
			if (edit_notify2[0] == editor) {
				break;
			}
		}

		// if there is target editor.
		if (i != edit_notify.Length) {
			// Strictly newer only; an equal sequence returns false, so AddEditor and DelEditor do
			// nothing.
			if (edit_notify2[1].CompareTo(notify_seq) < 0) {
				buf = "";
				for (int j = 0; j < edit_notify.Length; j++) {
					if (buf != "") {
						buf = buf + " ";
					}
					if (j != i) {
						buf = buf + edit_notify[j];
					} else {
						buf = buf + editor + "@" + notify_seq;
					}
				}
				this.m_recent_edit_notify_seq_list[idx] = buf;
				Trace.WriteLine("<-UpdateRecentEditNotify(" + this.m_recent_edit_notify_seq_list[idx] + ")");

				return true;
			} else {
				Trace.WriteLine("<-UpdateRecentEditNotify(false)");
				return false;
			}
		} 

		if (this.m_recent_edit_notify_seq_list[idx] != "") {
			this.m_recent_edit_notify_seq_list[idx] = this.m_recent_edit_notify_seq_list[idx] + " ";
		}
		// if there is no target editor.
		this.m_recent_edit_notify_seq_list[idx] = this.m_recent_edit_notify_seq_list[idx] + editor + "@" + notify_seq;
		Trace.WriteLine("<-UpdateRecentEditNotify(" + this.m_recent_edit_notify_seq_list[idx] + ")");

		return true;
	}

	/// <summary>
	/// Resets the order to 0..m_length-1, then exchange-sorts it. Two entries swap when the earlier
	/// timestamp is greater, or when timestamps are equal and the earlier owner is greater, giving
	/// ascending (timestamp, owner) order. The cost is quadratic in the revision count on every
	/// append.
	/// </summary>
	public void RebuildIndexOrderList()
	{
		int i;
		int j;

		// initialize order.
		Array.Resize<int>(ref this.m_index_order_list, this.m_length);
		for (i = 0; i < this.m_length; i++) {
			this.m_index_order_list[i] = i;
		}

		// resort.
		for (i = 0; i < this.m_length - 1; i++) {
			for (j = i + 1; j < this.m_length; j++) {
				int tmp_i;
				int tmp_j;
				tmp_i = this.m_index_order_list[i];
				tmp_j = this.m_index_order_list[j];

				if (this.m_timestamp_list[tmp_i].CompareTo(this.m_timestamp_list[tmp_j]) >= 0) {
					if (this.m_timestamp_list[tmp_i].CompareTo(this.m_timestamp_list[tmp_j]) > 0 || this.m_owner_list[tmp_i].CompareTo(this.m_owner_list[tmp_j]) > 0) {
						int tmp;
						tmp = this.m_index_order_list[i];
						this.m_index_order_list[i] = this.m_index_order_list[j];
						this.m_index_order_list[j] = tmp;
					}
				}
			}
		}
	}

	// get id shown at title bar.
	public int GetIndexByDesc(int order_idx)
	{
		// order_idx 0 is the newest revision. Example: with 3 revisions, order_idx 0 maps to order
		// slot 2, and order_idx 3 gives i = -1 and returns -1.
		int i;
		i = this.m_length - order_idx - 1;
		if ((0 <= i) && (i < this.m_length)) {
			return this.m_index_order_list[i];
		}
		return -1;
	}

	// check approver of index.
	public Boolean IsApproveIndex(String handle, int idx)
	{
		// Checks by raw index, so unlike IsApprover it never creates a revision; idx must be in
		// range.
		int i;
		String[] a;

		a = this.m_approver_list[idx].Split(new char[]{' '});
		for (i = 0; i < a.Length; i++ ) {
			if (a[i] == handle) {
				return true;
			}
		}
		return false;
	}

	// read file by utf-8, make html.
	public string MakeHTMLFromTemplate(string[] keys, string[] vals, string template_filename)
	{
		// Reads the UTF-8 template and replaces each "<TMPL_VAR NAME=KEY>" marker with its value.
		// The closing '>' in the pattern keeps NAME from matching NAME_0. Keys go into the regex
		// unescaped, and the keys used here contain only letters, digits and '_'.
		int i;
		string result;

		StreamReader st;

		st = new StreamReader(template_filename, Encoding.GetEncoding("utf-8"));
		result = st.ReadToEnd();
		st.Close();

		for (i = 0; i < keys.Length; i++) {
			string pattern = "<TMPL_VAR NAME=" + keys[i] + ">";
			// '$' starts a substitution in a Regex replacement string, so each one is doubled to
			// stay literal: a value "a$1" is passed as "a$$1" and appears as "a$1".
			result = Regex.Replace(result, pattern, vals[i].Replace("$", "$$"));
		}

		return result;
	}
	#endregion	// logic functions

	#region		// destructor.
	/// <summary>
	/// Holds no unmanaged resources, so there is nothing to release.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
	}

	public void Dispose()
	{
		// Suppressing finalization has no effect beyond the standard dispose pattern, since the
		// class declares no finalizer.
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}
	#endregion	// destructor.
}
