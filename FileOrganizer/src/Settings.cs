/*
 * Loads the rule files from one folder into rule lists and word sets, turning lines it cannot
 * parse into warnings instead of failing. Load reads categories.txt, extensions.txt and words.txt
 * in that order through Lines, which passes each meaningful line to a parser and records a
 * numbered warning when it is rejected, then builds CategoryNames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FileOrganizer;

/// <summary>분류·확장자 설정. 읽을 수 없는 줄은 무시하고 경고를 모은다.</summary>
// 파일 하나의 잘못된 줄보다 실행 중인 작업을 멈추지 않게 한다.
// 잘못된 줄은 다음 불러오기에서 이유를 다시 보게 한다.

public sealed class Settings {
    // 분류 규칙과 확장자 규칙은 한 줄씩 이어가는 형식을 사용한다.
    // 각 줄은 '분류=값, 값' 형식으로 값을 쉼표로 나열한다.
    internal readonly List<Rule> Categories = new List<Rule>();
    internal readonly List<Rule> Extensions = new List<Rule>();
    // 분류 규칙의 값을 모두 모아 둔다.
    internal readonly HashSet<string> Keywords = new HashSet<string>(Paths.Comparer);
    // 흔한 말·접미사·유지 낱말은 별도 섹션으로 받는다.
    internal readonly HashSet<string> Common = new HashSet<string>(Paths.Comparer), Keep = new HashSet<string>(Paths.Comparer);
    internal string[] Suffixes;
    public string FolderPath { get; private set; }
    public List<string> Warnings { get; private set; } // 프로그램 폴더 파일별 불러오기 경고
    // 결과 표에서 고를 수 있는 분류 이름들. 겹치는 이름은 한 번만 두고 "기타"를 덧붙인다.
    public IList<string> CategoryNames { get; private set; }
    public static Settings Load() { return Load(AppFiles.ConfigFolder); }

    public static Settings Load(string folder) {
        Settings s = new Settings { FolderPath = Paths.Full(folder), Warnings = new List<string>() };
        s.ReadRules("categories.txt", s.Categories, false);
        s.ReadRules("extensions.txt", s.Extensions, true);
        s.ReadWords();
        // Names keep first-seen order, categories before extensions; "기타" comes last unless a rule
        // already uses it.
        s.CategoryNames = s.Categories.Concat(s.Extensions).Select(r => r.Category).Concat(new[] { "기타" })
            .Distinct(Paths.Comparer).ToList().AsReadOnly();
        return s;
    }

    // 분류 기준과 말 목록은 파일마다 줄 단위로 같은 형식을 본다.
    void Lines(string file, Func<string, bool> accept) {
        string[] lines = AppFiles.ConfigLines(FolderPath, file);
        for (int i = 0; i < lines.Length; i++) {
            // Blank and "#" lines are skipped without warning; warning line numbers start at 1.
            string line = lines[i].Trim();
            if (line.Length != 0 && !line.StartsWith("#") && !accept(line))
                Warnings.Add(string.Format("{0} {1}번째 줄: 설정 형식이 올바르지 않습니다.", file, i + 1));
        }
    }

    void ReadRules(string file, List<Rule> rules, bool extensions) {
        Lines(file, delegate(string line) {
            // Exactly one '=' and a non-blank category are needed; "문서=계획, 보고서" gives category 문서
            // with values 계획 and 보고서.
            string[] parts = line.Split('='); if (parts.Length != 2 || string.IsNullOrWhiteSpace(parts[0])) return false;
            string[] values = parts[1].Split(',').Select(x => x.Trim()).ToArray();
            // One bad value rejects the whole line; extension values need a leading '.' and a
            // name, so ".pdf" passes while "pdf" and "." fail.
            if (values.Any(x => x.Length == 0 || extensions && (x.Length < 2 || x[0] != '.' || x.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0))) return false;
            rules.Add(new Rule { Category = parts[0].Trim(), Values = values });
            if (!extensions) Keywords.UnionWith(values); return true;
        });
    }

    void ReadWords() {
        HashSet<string> suffixes = new HashSet<string>(Paths.Comparer);
        Dictionary<string, HashSet<string>> sections = new Dictionary<string, HashSet<string>>
            { { "[흔한 말]", Common }, { "[접미사]", suffixes }, { "[떼지 않을 낱말]", Keep } };
        HashSet<string> section = null;
        Lines("words.txt", delegate(string line) {
            // An unknown header sets section to null, so following lines are rejected until a
            // known header appears.
            if (line.StartsWith("[")) return sections.TryGetValue(line, out section);
            string[] words = line.Split(new[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // Words split on commas, spaces and tabs must be letters or digits only; words before
            // any header are rejected.
            if (section == null || words.Length == 0 || words.Any(w => !w.All(char.IsLetterOrDigit))) return false;
            section.UnionWith(words); return true;
        });
        // 긴 접미사가 짧은 접미사보다 먼저 맞도록 길이가 긴 순으로 둔다.
        Suffixes = suffixes.OrderByDescending(x => x.Length).ToArray();
    }
}
