/*
 * Pins down how SSDContent behaves: versions keyed by a timestamp and owner pair, the current
 * version chosen by latest timestamp, approver and editor lists guarded by per-user sequence
 * numbers, line diffs of bodies, and pages built from templates and styles in the shipped folder.
 * Each test makes a fresh instance, fills it through setters and add calls, then checks getters,
 * including the -1, empty or ? answers for missing indexes.
 */
using System;
using System.IO;
using Xunit;

public class SSDContentTests
{
	// the style folder that the library ships beside its binaries.
	private static readonly string m_style_dir = Path.Combine(AppContext.BaseDirectory, "style");

	[Fact]
	public void Versions()
	{
		SSDContent content = new SSDContent(m_style_dir);
		content.Initialize("doc");
		content.SetName("n1", "20240101000000", "bob");
		content.SetBody("b1", "20240101000000", "bob");
		content.SetEditorList("carol dave", "20240101000000", "bob");
		// The same timestamp with a new owner makes a second version at index 1, while every call
		// above updated the first one.
		content.SetName("n2", "20240101000000", "alice");

		Assert.Equal("doc", content.GetID());
		Assert.Equal(2, content.GetSize());
		Assert.Equal(2, content.GetLength());
		Assert.Equal(0, content.GetIndexByKey2("20240101000000", "bob"));
		Assert.Equal(-1, content.GetIndexByKey2("20240101000000", "eve"));
		Assert.Equal("n1", content.GetName(0));
		Assert.Equal("b1", content.GetBody(0));
		Assert.Equal("bob", content.GetOwner(0));
		Assert.Equal("20240101000000", content.GetTimestamp(0));
		Assert.Equal("carol dave", content.GetEditorList(0));
		Assert.Equal("", content.GetApproverList(0));
		Assert.Equal("", content.GetBody(1));
		// GetIndexByKey, unlike GetIndexByKey2, appends an empty version for an unknown key, so
		// this lookup returns the new index 2 and the length grows from 2 to 3.
		Assert.Equal(2, content.GetIndexByKey("20240101000000", "eve"));
		Assert.Equal(3, content.GetLength());
		content.Dispose();
	}

	[Fact]
	public void CurrentVersionIsLatestByTimestampThenOwner()
	{
		SSDContent content = new SSDContent(m_style_dir);
		Assert.Equal(-1, content.GetCurrentIndex());

		content.SetName("second", "20240102000000", "alice");
		content.SetName("first", "20240101000000", "bob");
		content.SetName("tie", "20240101000000", "carol");
		content.SetBody("latest", "20240102000000", "alice");
		content.AddApprover("dave", "20240102000000", "alice", "001");
		content.AddEditor("eve", "20240102000000", "alice", "001");

		Assert.Equal(0, content.GetCurrentIndex());
		Assert.Equal("second", content.GetCurrentName());
		Assert.Equal("second", content.ToString());
		Assert.Equal("latest", content.GetCurrentBody());
		Assert.Equal("alice", content.GetCurrentOwner());
		Assert.Equal("20240102000000", content.GetCurrentTimestamp());
		Assert.Equal("dave", content.GetCurrentApproverList());
		Assert.Equal("eve", content.GetCurrentEditorList());
		Assert.Equal(0, content.GetIndexByDesc(0));
		// Descending order breaks the timestamp tie by owner, so carol at index 2 comes before bob
		// at index 1.
		Assert.Equal(2, content.GetIndexByDesc(1));
		Assert.Equal(1, content.GetIndexByDesc(2));
		Assert.Equal(-1, content.GetIndexByDesc(3));
		Assert.Equal(-1, content.GetIndexByDesc(-1));
	}

	[Fact]
	public void ApproverApprovesOneVersionAtATime()
	{
		SSDContent content = new SSDContent(m_style_dir);
		content.SetName("v1", "20240101000000", "bob");
		content.SetName("v2", "20240102000000", "bob");
		Assert.Equal(-1, content.GetApprovedIndex("alice"));

		Assert.True(content.AddApprover("alice", "20240101000000", "bob", "001"));
		content.AddApprover("carol", "20240101000000", "bob", "001");
		Assert.Equal(0, content.GetApprovedIndex("alice"));
		// An approver holds one version at a time: approving version 1 takes alice off version 0
		// and leaves only carol there.
		Assert.True(content.AddApprover("alice", "20240102000000", "bob", "002"));
		Assert.Equal("carol", content.GetApproverList(0));
		Assert.Equal("alice", content.GetApproverList(1));
		Assert.True(content.IsApprover("alice", "20240102000000", "bob"));
		Assert.False(content.IsApprover("alice", "20240101000000", "bob"));
		Assert.True(content.IsApproveIndex("alice", 1));
		Assert.False(content.IsApproveIndex("alice", 0));
		Assert.Equal(1, content.GetApprovedIndex("alice"));

		content.DelApprover("alice", "20240102000000", "bob", "003");
		Assert.Equal("", content.GetApproverList(1));
		content.ClearApproverFromAllVersion("carol", "004");
		Assert.Equal("", content.GetApproverList(0));
		Assert.Equal(-1, content.GetApprovedIndex("carol"));
	}

	[Fact]
	public void ApproveStatusAndFlag()
	{
		SSDContent content = new SSDContent(m_style_dir);
		content.SetName("v", "20240101000000", "bob");
		string members = "alice bob carol";

		// Status is none, other when only others approved, me when only the viewer did, me_other
		// for both, and all once every listed member did.
		Assert.Equal("none", content.GetApproveStatusString(0, members, "alice"));
		// The flag has two places: m when the viewer approved and o when someone else did, each _
		// otherwise.
		Assert.Equal("__", content.GetApproveStateFlagString(0, "alice"));
		content.AddApprover("bob", "20240101000000", "bob", "001");
		Assert.Equal("other", content.GetApproveStatusString(0, members, "alice"));
		Assert.Equal("_o", content.GetApproveStateFlagString(0, "alice"));
		Assert.Equal("me", content.GetApproveStatusString(0, members, "bob"));
		Assert.Equal("m_", content.GetApproveStateFlagString(0, "bob"));
		content.AddApprover("alice", "20240101000000", "bob", "001");
		Assert.Equal("me_other", content.GetApproveStatusString(0, members, "alice"));
		Assert.Equal("mo", content.GetApproveStateFlagString(0, "alice"));
		content.AddApprover("carol", "20240101000000", "bob", "001");
		Assert.Equal("all", content.GetApproveStatusString(0, members, "alice"));
	}

	[Fact]
	public void Editors()
	{
		SSDContent content = new SSDContent(m_style_dir);
		content.AddEditor("alice", "20240101000000", "bob", "001");
		// A repeat add with a newer sequence keeps a single entry, so each editor appears once in
		// the list.
		content.AddEditor("alice", "20240101000000", "bob", "002");
		content.AddEditor("carol", "20240101000000", "bob", "001");
		Assert.Equal("alice carol", content.GetEditorList(0));
		Assert.True(content.IsEditor("carol", "20240101000000", "bob"));

		// an older sequence is dropped, a newer one deletes.
		content.DelEditor("alice", "20240101000000", "bob", "001");
		Assert.True(content.IsEditor("alice", "20240101000000", "bob"));
		content.DelEditor("alice", "20240101000000", "bob", "003");
		Assert.False(content.IsEditor("alice", "20240101000000", "bob"));
		Assert.Equal("carol", content.GetEditorList(0));
	}

	[Fact]
	public void RepeatedOrOlderNotifyChangesNothing()
	{
		SSDContent content = new SSDContent(m_style_dir);
		// The first notice for a user and version key is recorded; an equal or lower sequence
		// afterwards returns false.
		Assert.True(content.UpdateRecentApproveNotify("alice", "20240101000000", "bob", "005"));
		Assert.False(content.UpdateRecentApproveNotify("alice", "20240101000000", "bob", "005"));
		Assert.False(content.UpdateRecentApproveNotify("alice", "20240101000000", "bob", "004"));
		// Sequences are kept per user, so carol's 001 passes despite alice's 005.
		Assert.True(content.UpdateRecentApproveNotify("carol", "20240101000000", "bob", "001"));
		Assert.True(content.UpdateRecentEditNotify("alice", "20240101000000", "bob", "001"));

		// the add or delete that carries a stale sequence is dropped.
		Assert.False(content.AddApprover("alice", "20240101000000", "bob", "005"));
		Assert.Equal("", content.GetApproverList(0));
		// 006 beats the recorded 005 and applies, but the delete repeats 006, which is not newer,
		// so alice stays.
		Assert.True(content.AddApprover("alice", "20240101000000", "bob", "006"));
		content.DelApprover("alice", "20240101000000", "bob", "006");
		Assert.Equal("alice", content.GetApproverList(0));

		// the two-argument form refuses when any version holds a newer sequence, else sets it on every version.
		content.SetName("v2", "20240102000000", "bob");
		// Version 0 already holds 006 for alice, so 005 is refused.
		Assert.False(content.UpdateRecentApproveNotify("alice", "005"));
		Assert.True(content.UpdateRecentApproveNotify("alice", "007"));
		// The 007 just set on every version makes this equal sequence stale on version 1.
		Assert.False(content.UpdateRecentApproveNotify("alice", "20240102000000", "bob", "007"));
		// The bulk update for alice left carol's 001 alone, so 002 still counts as newer.
		Assert.True(content.UpdateRecentApproveNotify("carol", "20240101000000", "bob", "002"));
	}

	[Fact]
	public void BodyDiff()
	{
		SSDContent content = new SSDContent(m_style_dir);
		// Owners and timestamps here serve only as keys; the seven pairs make indexes 0 to 6 in
		// call order.
		content.SetBody("a\nb c\nd", "1", "lf");
		content.SetBody("a\nx\nd", "2", "lf");
		content.SetBody("a\r\nb c\r\nd", "1", "crlf");
		content.SetBody("a\r\nx\r\nd", "2", "crlf");
		content.SetBody("", "3", "empty");
		// The blank second line counts as a line and shows below as a bare green +.
		content.SetBody("a\n\nb\nc", "4", "tie");
		content.SetBody("b\na\nc", "5", "tie");

		// The first index is the newer side: lines found only there get + and the first color,
		// lines only in the second get - and the second color, shared lines get a space, and
		// spaces become &nbsp;.
		string expected = " a\n<font color=\"green\">+b&nbsp;c</font>\n<font color=\"red\">-x</font>\n d\n";
		Assert.Equal(expected, content.GetBodyDiff(0, 1, "green", "red"));
		// CRLF bodies give the same output as the LF pair, with no carriage return left in any
		// line.
		Assert.Equal(expected, content.GetBodyDiff(2, 3, "green", "red"));
		// An empty body yields no lines, so every line of the other side is marked removed here
		// and added in the reversed call.
		Assert.Equal("<font color=\"red\">-a</font>\n<font color=\"red\">-x</font>\n<font color=\"red\">-d</font>\n"
			, content.GetBodyDiff(4, 1, "green", "red"));
		Assert.Equal("<font color=\"green\">+a</font>\n<font color=\"green\">+x</font>\n<font color=\"green\">+d</font>\n"
			, content.GetBodyDiff(1, 4, "green", "red"));
		// a tie gives the "-" lines first.
		Assert.Equal("<font color=\"red\">-b</font>\n a\n<font color=\"green\">+</font>\n<font color=\"green\">+b</font>\n c\n"
			, content.GetBodyDiff(5, 6, "green", "red"));
	}

	[Fact]
	public void ContentPage()
	{
		SSDContent content = new SSDContent(m_style_dir);
		content.Initialize("doc");
		content.SetName("Plan", "20240315093012", "bob");
		content.SetBody("x < y", "20240315093012", "bob");
		content.AddApprover("alice", "20240315093012", "bob", "001");
		content.AddEditor("carol", "20240315093012", "bob", "001");

		// The last two arrays pair account names with display names, so carol shows as Carol C.
		// while the unmapped owner shows as bob.
		string html = content.GetContentHtml(0, "cls", "content.tmpl", "alice bob carol", "alice"
			, new string[]{"carol"}, new string[]{"Carol C."});
		Assert.DoesNotContain("<TMPL_VAR", html);
		Assert.Contains("x&nbsp;&lt;&nbsp;y", html);
		Assert.Contains("class=\"cls\"", html);
		// A yyyyMMddHHmmss timestamp renders as MM/dd HH:mm:ss followed by the owner in
		// parentheses.
		Assert.Contains("03/15 09:30:12(bob)", html);
		Assert.Contains("editors: carol&nbsp;", html);
		Assert.Contains("<td>Carol C.</td>", html);
		Assert.Contains("<td>bob</td>", html);
		// The viewer alice is the only approver, which gives one approver, status me and a true
		// own-approval flag.
		Assert.Contains("approvers: 1 / status: me / approved by me: true", html);
		Assert.Equal("", content.GetContentHtml(1, "cls", "content.tmpl", "alice", "alice", new string[0], new string[0]));
	}

	[Fact]
	public void HistoryNameAndHtmlSafety()
	{
		SSDContent content = new SSDContent(m_style_dir);
		content.SetName("v", "20240315093012", "bob");
		Assert.Equal("03/15 09:30:12(bob)", content.GetHistoryNameByIndex(0));
		Assert.Equal("?", content.GetHistoryNameByIndex(1));
		Assert.Equal("&amp;&quot;&lt;&gt;&nbsp;&#64;&#39;", content.GetHtmlSafetyString("&\"<> @'"));
	}

	[Fact]
	public void DiffPage()
	{
		SSDContent content = new SSDContent(m_style_dir);
		content.Initialize("doc");
		content.SetName("old", "20240101000000", "bob");
		content.SetBody("a\nb", "20240101000000", "bob");
		content.SetName("new", "20240102000000", "bob");
		content.SetBody("a\nc", "20240102000000", "bob");

		// The newer index comes first, and the header shows each name with its history label.
		string html = content.GetContentDiffHtml(1, 0, "green", "red", "diff.tmpl", new string[0], new string[0]);
		Assert.DoesNotContain("<TMPL_VAR", html);
		Assert.Contains("new (01/02 00:00:00(bob)) / old (01/01 00:00:00(bob))", html);
		Assert.Contains(content.GetBodyDiff(1, 0, "green", "red"), html);
		Assert.Equal("", content.GetContentDiffHtml(0, 2, "green", "red", "diff.tmpl", new string[0], new string[0]));
	}

	[Fact]
	public void StyleSheet()
	{
		SSDContent content = new SSDContent(m_style_dir);
		Assert.Equal(File.ReadAllText(Path.Combine(m_style_dir, "default.css")), content.GetStyle("default"));
		// A name with no file behind it throws instead of returning an empty string.
		Assert.Throws<FileNotFoundException>(() => content.GetStyle("missing"));
	}
}
