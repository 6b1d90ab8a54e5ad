/*
 * Groups one-dimensional coordinates into rows or columns and lays items out in a two-dimensional
 * grid from those groups. ClusterByNaturalBreaks sorts the values, measures the gaps between
 * neighbours and starts a new cluster at each gap above a threshold. ClusterMeans turns the
 * cluster ids into one mean coordinate per cluster, and FindNearest snaps a coordinate to the
 * closest mean. BuildClusterGrid and GetClusterTargets both run this pipeline on the top and left
 * values, using a quarter of the median item height or width as the minimum separation.
 * BuildClusterGrid also places each item into a null-filled grid and counts the cells that were
 * already taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelbeLix.VSTO.Logic
{
    internal static class GridHelper
    {
        /// <summary>
        /// 自然な分かれ目検出: 隣接距離の Otsu 閾値で
        /// クラスタを区切る（元の順序を保持してクラスタ番号の配列を返す）。
        /// 標準偏差方式では単一ギャップが巨大だと小さなギャップが紛れて
        /// クラスタが潰れる。Otsu 方式は値分布を2クラス（短ギャップ/長ギャップ）に
        /// 最適分割する。
        /// さらに、単独で巨大な外れ値ギャップ（パターンが異なる行またはグループ）が
        /// Otsu 閾値を引き上げてしまう問題を防ぐため、IQR ベースの
        /// 外れ値除外したギャップ値に対して Otsu を適用する。
        /// </summary>
        public static List<int> ClusterByNaturalBreaks(List<double> values, double minSeparation)
        {
            // Empty input gives no ids and a single value is cluster 0, so at least two values
            // reach the code below and the gap and quartile arrays are never empty.
            if (values.Count == 0) return new List<int>();
            if (values.Count == 1) return new List<int> { 0 };

            // Index keeps each value's input position, so ids can be written back in input order
            // after the work is done on the sorted copy.
            var paired = values.Select((v, i) => new { Value = v, Index = i })
                               .OrderBy(x => x.Value).ToList();

            // gaps[i] is the distance between sorted neighbours i and i+1 and is never negative.
            double[] gaps = new double[paired.Count - 1];
            for (int i = 0; i < gaps.Length; i++)
                gaps[i] = paired[i + 1].Value - paired[i].Value;

            double[] sortedGaps = gaps.OrderBy(g => g).ToArray();
            // Quartiles are picked by integer index with no interpolation; for gaps [1,2,38,49] q1
            // is element 1 (2) and q3 is element 3 (49), so the bound is 49 + 1.5*47 = 119.5.
            double q1 = sortedGaps[sortedGaps.Length / 4];
            double q3 = sortedGaps[3 * sortedGaps.Length / 4];
            double iqr = q3 - q1;
            double outlierBound = q3 + 1.5 * iqr;

            // Otsu は外れ値ギャップを除外した集合のみから求める。
            // 巨大な外れ値ギャップが Otsu 閾値を吊り上げ、
            // 小さなギャップ（例: 0 近傍）も同一クラスタに吸収されてしまう問題を防ぐ。
            var gapsForThreshold = gaps.Where(g => g <= outlierBound).ToArray();
            // The threshold never drops below minSeparation, so a gap no larger than minSeparation
            // never splits a cluster.
            double threshold = gapsForThreshold.Length > 0
                ? Math.Max(OtsuThreshold(gapsForThreshold), minSeparation)
                : minSeparation;

            var clusterIds = new int[paired.Count];
            int cluster = 0;

            clusterIds[paired[0].Index] = 0;
            // Example: values [10,12,50,51,100] with minSeparation 5 give gaps 2,38,1,49 and a
            // threshold of 20, so the result in input order is [0,0,1,1,2]; ids start at 0, have
            // no holes and rise with the value.
            for (int i = 0; i < gaps.Length; i++)
            {
                // The comparison is strict, so a gap exactly equal to the threshold keeps both
                // values in one cluster.
                if (gaps[i] > threshold)
                    cluster++;
                clusterIds[paired[i + 1].Index] = cluster;
            }

            return clusterIds.ToList();
        }

        /// <summary>
        /// Tries each cut between consecutive sorted gaps, scores it by the between-class variance
        /// wB*wF*(mB-mF)^2, and returns the midpoint around the best cut; for [1,2,38,49] the
        /// scores are 154, 441 and 234, so the result is (2+38)/2 = 20.
        /// </summary>
        private static double OtsuThreshold(double[] gaps)
        {
            // One gap gives no cut, so 0 is returned and the caller's minSeparation decides.
            if (gaps.Length <= 1) return 0;
            double[] sorted = gaps.OrderBy(g => g).ToArray();
            int n = sorted.Length;
            double total = sorted.Sum();
            // If no cut gives a positive between-class variance, as when all gaps are equal, 0 is
            // returned and the caller's minSeparation decides.
            double bestThreshold = 0;
            double maxVar = 0;

            double sumB = 0;
            int countB = 0;
            for (int i = 0; i < n - 1; i++)
            {
                countB++;
                sumB += sorted[i];
                double wB = (double)countB / n;
                double wF = (double)(n - countB) / n;
                double mB = sumB / countB;
                double mF = (total - sumB) / (n - countB);
                double betweenVar = wB * wF * (mB - mF) * (mB - mF);
                // Only a strictly larger score replaces the best, so the first cut wins among
                // equal scores.
                if (betweenVar > maxVar)
                {
                    maxVar = betweenVar;
                    bestThreshold = (sorted[i] + sorted[i + 1]) / 2.0;
                }
            }

            return bestThreshold;
        }

        /// <summary>
        /// クラスタIDからクラスタ平均位置の配列を計算
        /// </summary>
        public static double[] ClusterMeans(List<double> values, List<int> indices)
        {
            // Values and indices are matched by position; ids must be non-negative and the list
            // non-empty, and the cluster count is the highest id plus one.
            int numClusters = indices.Max() + 1;
            double[] sums = new double[numClusters];
            int[] counts = new int[numClusters];

            for (int i = 0; i < values.Count; i++)
            {
                sums[indices[i]] += values[i];
                counts[indices[i]]++;
            }

            double[] means = new double[numClusters];
            for (int i = 0; i < numClusters; i++)
                means[i] = counts[i] > 0 ? sums[i] / counts[i] : 0;
            return means;
        }

        /// <summary>
        /// Returns the middle element for odd counts, the average of the two middle elements for
        /// even counts, and 0 for none; for example, [4,1,3,2] gives 2.5.
        /// </summary>
        private static double Median(IEnumerable<double> source)
        {
            double[] values = source.OrderBy(x => x).ToArray();
            int n = values.Length;
            if (n == 0) return 0;
            if (n % 2 == 1) return values[n / 2];
            return (values[n / 2 - 1] + values[n / 2]) / 2.0;
        }

        /// <summary>
        /// Top/Left座標から2Dグリッドを構築。
        /// 空セルは null で表現。collisionCount に衝突件数を返す。
        /// </summary>
        public static List<List<T>> BuildClusterGrid<T>(
            List<T> items,
            Func<T, double> getTop,
            Func<T, double> getLeft,
            Func<T, double> getHeight,
            Func<T, double> getWidth,
            out int collisionCount) where T : class
        {
            collisionCount = 0;

            // Items must be non-empty; with a median height of 40, tops 10 or less apart never
            // start a new row.
            double medianH = Median(items.Select(getHeight));
            double medianW = Median(items.Select(getWidth));

            var topVals = items.Select(getTop).ToList();
            var leftVals = items.Select(getLeft).ToList();

            var rowClusters = ClusterByNaturalBreaks(topVals, medianH / 4.0);
            var colClusters = ClusterByNaturalBreaks(leftVals, medianW / 4.0);

            double[] rowTargets = ClusterMeans(topVals, rowClusters);
            double[] colTargets = ClusterMeans(leftVals, colClusters);

            int numRows = rowTargets.Length;
            int numCols = colTargets.Length;

            var grid = new List<List<T>>(numRows);
            for (int r = 0; r < numRows; r++)
            {
                var row = new List<T>(numCols);
                for (int c = 0; c < numCols; c++)
                    row.Add(null);
                grid.Add(row);
            }

            // Rows and columns are clustered independently, so cells can stay null; when two items
            // snap to one cell, the later item replaces the earlier one and each replacement is
            // counted.
            foreach (var item in items)
            {
                int r = FindNearest(getTop(item), rowTargets);
                int c = FindNearest(getLeft(item), colTargets);
                if (grid[r][c] != null)
                    collisionCount++;
                grid[r][c] = item;
            }

            return grid;
        }

        /// <summary>
        /// グリッド再配置用のターゲット座標を計算（描画なし）
        /// </summary>
        public static (double[] rowTargets, double[] colTargets) GetClusterTargets<T>(
            List<T> items,
            Func<T, double> getTop,
            Func<T, double> getLeft,
            Func<T, double> getHeight,
            Func<T, double> getWidth) where T : class
        {
            // Same steps as BuildClusterGrid; returns only the ascending row and column means,
            // without building the grid.
            double medianH = Median(items.Select(getHeight));
            double medianW = Median(items.Select(getWidth));

            var topVals = items.Select(getTop).ToList();
            var leftVals = items.Select(getLeft).ToList();

            var rowClusters = ClusterByNaturalBreaks(topVals, medianH / 4.0);
            var colClusters = ClusterByNaturalBreaks(leftVals, medianW / 4.0);

            return (ClusterMeans(topVals, rowClusters), ClusterMeans(leftVals, colClusters));
        }

        /// <summary>
        /// targets must have at least one element; on equal distances the lower index wins because
        /// only a strictly smaller distance replaces the best.
        /// </summary>
        public static int FindNearest(double value, double[] targets)
        {
            int best = 0;
            double bestDist = Math.Abs(value - targets[0]);
            for (int i = 1; i < targets.Length; i++)
            {
                double d = Math.Abs(value - targets[i]);
                if (d < bestDist) { bestDist = d; best = i; }
            }
            return best;
        }
    }
}
