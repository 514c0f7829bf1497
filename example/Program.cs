/*
 * Builds one document with two versions and their approver and editor lists, then prints three
 * things: the current version's history label, its rendered page for a viewer, and a diff page
 * against the next-newest version.
 */
using System;
using System.IO;

// one document with two versions, approved by two members and edited by one.
using (SSDContent content = new SSDContent(Path.Combine(AppContext.BaseDirectory, "style")))
{
	content.Initialize("doc-1");
	content.SetName("Plan", "20240315093012", "bob");
	content.SetBody("step one\nstep two\nask bob@example.com", "20240315093012", "bob");
	content.SetName("Plan v2", "20240316101500", "alice");
	content.SetBody("step one\nstep 2\nask bob@example.com", "20240316101500", "alice");
	content.AddApprover("alice", "20240316101500", "alice", "001");
	content.AddApprover("bob", "20240316101500", "alice", "001");
	content.AddEditor("carol", "20240316101500", "alice", "001");

	int current_idx = content.GetCurrentIndex();
	Console.WriteLine(content.GetHistoryNameByIndex(current_idx));
	Console.WriteLine(content.GetContentHtml(current_idx, "current", "content.tmpl", "alice bob carol", "alice"
		, new string[]{"carol"}, new string[]{"Carol C."}));
	// GetIndexByDesc(1) picks the next-newest version, which is index 0 here, and the empty arrays
	// give no display names.
	Console.WriteLine(content.GetContentDiffHtml(current_idx, content.GetIndexByDesc(1), "green", "red", "diff.tmpl"
		, new string[0], new string[0]));
}
