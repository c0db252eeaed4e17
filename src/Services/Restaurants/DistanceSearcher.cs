using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace telmeRex.Services.Restaurants;

public static class DistanceSearcher
{
    private static readonly Regex WhiteSpaceRegex = new Regex(@"\s+", RegexOptions.Compiled);
    private static readonly Regex HouseAndLetterRegex = new Regex(@"\b(д|л)\b", RegexOptions.Compiled);
    private static readonly Regex NotSymbolsRegex = new Regex(@"[^\w\s]", RegexOptions.Compiled);
    
    public static bool IsAddressMatch(string address, string searchText, int threshold = 1)
    {
        if (string.IsNullOrWhiteSpace(searchText)) return true;

        // Предварительная нормализация
        string normalizedAddress = Normalize(address);
        string normalizedSearch = Normalize(searchText);

        var addrSpan = normalizedAddress.AsSpan();
    
        // Создаем итератор токенов для поиска без аллокаций
        var searchTokens = new Tokenizer(normalizedSearch.AsSpan(), ' ');
        
        while (searchTokens.MoveNext(out ReadOnlySpan<char> searchWord))
        {
            if (searchWord.IsEmpty) continue;

            bool wordFoundInAddress = false;

            // 1. Точная проверка через IndexOf (самый быстрый путь)
            if (searchWord.Length <= 2)
            {
                // Для коротких слов (дом 4) просто проверяем вхождение, чтобы не искать 'дм' вместо 'д'
                if (addrSpan.IndexOf(searchWord, StringComparison.Ordinal) >= 0)
                    wordFoundInAddress = true;
            }
            else
            {
                // 2. Попытка найти слово в адресе с учетом порога ошибок
                // Динамический порог: для 3-4 букв 1 ошибка, для 5-8 букв — 2 ошибки и т.д.
                int dynThreshold = Math.Max(threshold, ComputeDynamicThreshold(searchWord.Length));
            
                // Сначала пробуем сравнить по словам, это быстрее полного скользящего окна
                var addrTokens = new Tokenizer(addrSpan, ' ');
                while (addrTokens.MoveNext(out ReadOnlySpan<char> w))
                {
                    if (!TokenMatches(w, searchWord, dynThreshold)) continue;

                    wordFoundInAddress = true;
                    break;
                }

                // 3. Если по словам не нашли — проверяем как подстроку со скользящим окном (fuzzy)
                if (!wordFoundInAddress && FuzzyContains(addrSpan, searchWord, dynThreshold))
                {
                    wordFoundInAddress = true;
                }
            }

            if (!wordFoundInAddress) 
                return false;
        }
        
        return true;
    }

    // Вспомогательный метод для проверки одного токена (убирает дублирование логики)
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool TokenMatches(ReadOnlySpan<char> addrToken, ReadOnlySpan<char> searchToken, int dynThreshold)
    {
        if (addrToken.IndexOf(searchToken, StringComparison.Ordinal) >= 0)
            return true;

        if (Math.Abs(addrToken.Length - searchToken.Length) <= dynThreshold &&
            LevenshteinDistanceBounded(addrToken, searchToken, dynThreshold) <= dynThreshold)
            return true;

        // Если токен длиннее паттерна, пробуем найти паттерн внутри токена методом скользящего окна (fuzzy)
        if (addrToken.Length > searchToken.Length)
        {
            for (int j = 0; j <= addrToken.Length - searchToken.Length; j++)
            {
                if (LevenshteinDistanceBounded(addrToken.Slice(j, searchToken.Length), searchToken, dynThreshold) <= dynThreshold)
                    return true;
            }
        }
        return false;
    }

    // Fuzzy по всей подстроке (окно размера паттерна)
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool FuzzyContains(ReadOnlySpan<char> text, ReadOnlySpan<char> pattern, int dynThreshold)
    {
        // Быстрый точный контейнс уже проверен снаружи, но оставим — дешёво и безопасно
        if (text.IndexOf(pattern, StringComparison.Ordinal) >= 0)
            return true;

        for (int i = 0; i <= text.Length - pattern.Length; i++)
        {
            var window = text.Slice(i, pattern.Length);
            if (LevenshteinDistanceBounded(window, pattern, dynThreshold) <= dynThreshold)
                return true;
        }
        return false;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int ComputeDynamicThreshold(int length, double factor = 0.3)
    {
        // Округляем корректно: 4 буквы --> 1 ошибка; 6-7 букв --> 2 ошибки и т.п.
        return Math.Max(1, (int)Math.Round(length * factor));
    }

    private static int LevenshteinDistanceBounded(ReadOnlySpan<char> s, ReadOnlySpan<char> t, int maxDistance)
    {
        if (s.IsEmpty) return t.Length;
        if (t.IsEmpty) return s.Length;

        if (Math.Abs(s.Length - t.Length) > maxDistance)
            return maxDistance + 1;

        if (s.Length == t.Length && s.SequenceEqual(t))
            return 0;

        int n = s.Length;
        int m = t.Length;

        // Используем stackalloc для временного хранения строк матрицы (1-D rolling)
        Span<int> prev = stackalloc int[m + 1];
        Span<int> curr = stackalloc int[m + 1];

        for (int i = 0; i <= m; i++) prev[i] = i;

        for (int i = 1; i <= n; i++)
        {
            curr[0] = i;
            int minInRow = curr[0];
            for (int j = 1; j <= m; j++)
            {
                int cost = (s[i - 1] == t[j - 1]) ? 0 : 1;
                int insert = prev[j] + 1;
                int delete = curr[j - 1] + 1;
                int sub = prev[j - 1] + cost;
                int val = Math.Min(Math.Min(insert, delete), sub);
                curr[j] = val;
                if (val < minInRow) minInRow = val;
            }

            // early exit: если минимальное значение в строке > maxDistance, дальше всё будет >=
            if (minInRow > maxDistance) return maxDistance + 1;

            // swap prev & curr
            var tmp = prev; prev = curr; curr = tmp;
        }

        return prev[m];
    }

    private static string Normalize(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return string.Empty;

        string t = text.ToLowerInvariant()
            .Replace("пр-кт", "проспект")
            .Replace("д.", "дом")
            .Replace("лит.", "литера");

        t = HouseAndLetterRegex.Replace(t, m => m.ValueSpan switch
        {
            "д" => "дом",
            "л" => "литера",
            _ => m.Value
        });

        t = NotSymbolsRegex.Replace(t, " ");
        t = WhiteSpaceRegex.Replace(t, " ").Trim();
        
        return t;
    }
    
    // Структура-итератор для разбора строки на Span без использования string.Split
    private ref struct Tokenizer
    {
        private char _delimiter;
        private ReadOnlySpan<char> _span;
        public Tokenizer(ReadOnlySpan<char> span, char delimiter)
        {
            _delimiter = delimiter;
            _span = span;
        }

        public bool MoveNext(out ReadOnlySpan<char> token)
        {
            token = default;
            if (_span.IsEmpty) return false; 

            int index = _span.IndexOf(_delimiter);
            if (index < 0)
            {
                token = _span.Trim();
                _span = ReadOnlySpan<char>.Empty;
            }
            else
            {
                token = _span.Slice(0, index).Trim();
                _span = _span.Slice(index + 1);
            }
            return true;
        }
    }
}
