-- Schema of the Now measure database (PostgreSQL 15).
-- The stored procedures that DBMeasureDataRepository calls are functions here: Npgsql runs
-- CommandType.StoredProcedure as SELECT * FROM name("param" => ...), so parameters carry the
-- repository's exact (quoted) names. Periods are inclusive timestamps "dateFrom".."dateTo".

CREATE TABLE users (
    user_id serial PRIMARY KEY,
    registered_at timestamp NOT NULL,
    country text NOT NULL
);

CREATE TABLE sales (
    sale_id uuid PRIMARY KEY,
    name text NOT NULL
);

CREATE TABLE consignments (
    consignment_id serial PRIMARY KEY,
    location_code text NOT NULL,
    dispatched_at timestamp,
    delivery_cost numeric NOT NULL DEFAULT 0,
    saving numeric NOT NULL DEFAULT 0
);

-- origin 0 is the desktop site, any other origin a mobile one
CREATE TABLE orders (
    order_id serial PRIMARY KEY,
    created_at timestamp NOT NULL,
    user_id int REFERENCES users,
    sale_id uuid REFERENCES sales,
    country text NOT NULL,
    origin smallint NOT NULL DEFAULT 0,
    revenue numeric NOT NULL,
    items int NOT NULL DEFAULT 1,
    voucher_amount numeric NOT NULL DEFAULT 0,
    consignment_id int REFERENCES consignments
);

CREATE TABLE refunds (
    created_at timestamp NOT NULL,
    amount numeric NOT NULL
);

CREATE TABLE receipts (
    received_at timestamp NOT NULL,
    location_code text NOT NULL,
    stock_type text NOT NULL,
    units int NOT NULL
);

CREATE TABLE picks (
    picked_at timestamp NOT NULL,
    location_code text NOT NULL,
    units int NOT NULL,
    seconds numeric NOT NULL
);

-- activity: receiving, picking or dispatch
CREATE TABLE staff_hours (
    work_date date NOT NULL,
    location_code text NOT NULL,
    activity text NOT NULL,
    staff_qty int NOT NULL,
    work_hours numeric NOT NULL
);

-- GetRepositoryState reads the state of the database as SQL Server shows it
CREATE SCHEMA sys;
CREATE VIEW sys.databases AS
    SELECT datname::text AS name, CASE WHEN datallowconn THEN 'ONLINE' ELSE 'OFFLINE' END AS state_desc
    FROM pg_database;

-- Orders with their consignment's dispatch and whether that consignment holds more than one order
CREATE VIEW dispatched_orders AS
    SELECT o.*, c.location_code, c.dispatched_at,
           count(*) OVER (PARTITION BY o.consignment_id) > 1 AS consolidated
    FROM orders o JOIN consignments c ON c.consignment_id = o.consignment_id
    WHERE c.dispatched_at IS NOT NULL;

-- Revenue now: the period ('now', dt = latest order as yyyyMMdd.HHmmss), its last hour ('m') and minute ('s')
CREATE FUNCTION RevenueForShortPeriod("dateFrom" timestamp, "dateTo" timestamp)
RETURNS TABLE (t text, dt numeric, rev numeric) LANGUAGE sql AS $$
    SELECT 'now', coalesce(to_char(max(created_at), 'YYYYMMDD.HH24MISS')::numeric, 0), coalesce(sum(revenue), 0)
    FROM orders WHERE created_at BETWEEN "dateFrom" AND "dateTo"
    UNION ALL
    SELECT p.t, 0, coalesce(sum(o.revenue), 0)
    FROM (VALUES ('m', interval '1 hour'), ('s', interval '1 minute')) p(t, span)
    LEFT JOIN orders o ON o.created_at BETWEEN least("dateTo", localtimestamp) - p.span AND least("dateTo", localtimestamp)
    GROUP BY p.t
$$;

CREATE FUNCTION RevenueForLongPeriod("dateFrom" timestamp, "dateTo" timestamp)
RETURNS TABLE (t text, dt numeric, rev numeric) LANGUAGE sql AS $$
    SELECT * FROM RevenueForShortPeriod("dateFrom", "dateTo")
$$;

CREATE FUNCTION RevenueOnTime("dateFrom" timestamp, "dateTo" timestamp)
RETURNS TABLE (origin_0 numeric, origin_not_0 numeric, avg_order numeric, qty_orders int, qty_items int) LANGUAGE sql AS $$
    SELECT coalesce(sum(revenue) FILTER (WHERE origin = 0), 0), coalesce(sum(revenue) FILTER (WHERE origin <> 0), 0),
           round(coalesce(avg(revenue), 0), 2), count(*)::int, coalesce(sum(items), 0)::int
    FROM orders WHERE created_at BETWEEN "dateFrom" AND "dateTo"
$$;

CREATE FUNCTION StatisticPerCountry("dateFrom" timestamp, "dateTo" timestamp)
RETURNS TABLE (countryID text, revenue numeric, orders int, items int, users int) LANGUAGE sql AS $$
    SELECT coalesce(o.country, u.country), coalesce(o.revenue, 0), coalesce(o.orders, 0), coalesce(o.items, 0), coalesce(u.users, 0)
    FROM (SELECT country, sum(revenue) AS revenue, count(*)::int AS orders, sum(items)::int AS items
          FROM orders WHERE created_at BETWEEN "dateFrom" AND "dateTo" GROUP BY country) o
    FULL JOIN (SELECT country, count(*)::int AS users
               FROM users WHERE registered_at BETWEEN "dateFrom" AND "dateTo" GROUP BY country) u ON u.country = o.country
$$;

CREATE FUNCTION StatisticPerSale("dateFrom" timestamp, "dateTo" timestamp)
RETURNS TABLE (saleID uuid, name text, revenue_period numeric, revenue_all numeric) LANGUAGE sql AS $$
    SELECT s.sale_id, s.name, coalesce(sum(o.revenue) FILTER (WHERE o.created_at BETWEEN "dateFrom" AND "dateTo"), 0), sum(o.revenue)
    FROM sales s JOIN orders o ON o.sale_id = s.sale_id
    GROUP BY s.sale_id, s.name
$$;

-- Revenue per hour (Time = hour of day + 1) of each day from "dateFrom" to "dateTo": of that hour, or of the day up to its end
CREATE FUNCTION revenue_series("dateFrom" timestamp, "dateTo" timestamp, country text, origin smallint, cumulative boolean)
RETURNS TABLE (Date timestamp, "Time" int, SumValue numeric, CountValue int) LANGUAGE sql AS $$
    SELECT d.day, h.hour + 1,
           CASE WHEN cumulative THEN sum(coalesce(sum(o.revenue), 0)) OVER w ELSE coalesce(sum(o.revenue), 0) END,
           (CASE WHEN cumulative THEN sum(count(o.order_id)) OVER w ELSE count(o.order_id) END)::int
    FROM generate_series("dateFrom"::date::timestamp, "dateTo"::date::timestamp, interval '1 day') d(day)
    CROSS JOIN generate_series(0, 23) h(hour)
    LEFT JOIN orders o ON o.created_at >= d.day + make_interval(hours => h.hour)
                      AND o.created_at < d.day + make_interval(hours => h.hour + 1)
                      AND (revenue_series.country IS NULL OR o.country = revenue_series.country)
                      AND (revenue_series.origin IS NULL OR o.origin = revenue_series.origin)
    GROUP BY d.day, h.hour
    WINDOW w AS (PARTITION BY d.day ORDER BY h.hour)
    ORDER BY d.day, h.hour
$$;

CREATE FUNCTION SplitRevenue("dateFrom" timestamp, "dateTo" timestamp)
RETURNS TABLE (Date timestamp, "Time" int, SumValue numeric, CountValue int) LANGUAGE sql AS $$
    SELECT * FROM revenue_series("dateFrom", "dateTo", NULL, NULL, false)
$$;

CREATE FUNCTION CumulativeRevenue("dateFrom" timestamp, "dateTo" timestamp)
RETURNS TABLE (Date timestamp, "Time" int, SumValue numeric, CountValue int) LANGUAGE sql AS $$
    SELECT * FROM revenue_series("dateFrom", "dateTo", NULL, NULL, true)
$$;

CREATE FUNCTION SplitRevenueByCountry("dateFrom" timestamp, "dateTo" timestamp, country text)
RETURNS TABLE (Date timestamp, "Time" int, SumValue numeric, CountValue int) LANGUAGE sql AS $$
    SELECT * FROM revenue_series("dateFrom", "dateTo", country, NULL, false)
$$;

CREATE FUNCTION CumulativeRevenueByCountry("dateFrom" timestamp, "dateTo" timestamp, country text)
RETURNS TABLE (Date timestamp, "Time" int, SumValue numeric, CountValue int) LANGUAGE sql AS $$
    SELECT * FROM revenue_series("dateFrom", "dateTo", country, NULL, true)
$$;

CREATE FUNCTION SplitRevenueByCountryByOrigin("dateFrom" timestamp, "dateTo" timestamp, country text, origin smallint)
RETURNS TABLE (Date timestamp, "Time" int, SumValue numeric, CountValue int) LANGUAGE sql AS $$
    SELECT * FROM revenue_series("dateFrom", "dateTo", country, origin, false)
$$;

CREATE FUNCTION CumulativeRevenueByCountryByOrigin("dateFrom" timestamp, "dateTo" timestamp, country text, origin smallint)
RETURNS TABLE (Date timestamp, "Time" int, SumValue numeric, CountValue int) LANGUAGE sql AS $$
    SELECT * FROM revenue_series("dateFrom", "dateTo", country, origin, true)
$$;

-- Per hour of the day (1..24 or 0..23), min/avg/max of an amount per hour over the 28 days before dt (yyyyMMdd)
CREATE FUNCTION hourly_stat(dt int, first_hour int, amounts text)
RETURNS TABLE ("time" int, min numeric, avg numeric, max numeric) LANGUAGE sql AS $$
    SELECT h.hour + first_hour, min(a.amount), round(avg(a.amount), 2), max(a.amount)
    FROM generate_series((to_date(dt::text, 'YYYYMMDD') - 28)::timestamp, (to_date(dt::text, 'YYYYMMDD') - 1)::timestamp, interval '1 day') d(day)
    CROSS JOIN generate_series(0, 23) h(hour)
    CROSS JOIN LATERAL (
        SELECT coalesce(sum(x.amount), 0) AS amount
        FROM (SELECT created_at, revenue AS amount FROM orders WHERE amounts = 'revenue'
              UNION ALL SELECT created_at, voucher_amount FROM orders WHERE amounts = 'voucher'
              UNION ALL SELECT created_at, amount FROM refunds WHERE amounts = 'refund') x
        WHERE x.created_at >= d.day + make_interval(hours => h.hour) AND x.created_at < d.day + make_interval(hours => h.hour + 1)) a
    GROUP BY h.hour
    ORDER BY h.hour
$$;

CREATE FUNCTION HourlyRevenueStat(dt int)
RETURNS TABLE ("time" int, min numeric, avg numeric, max numeric) LANGUAGE sql AS $$
    SELECT * FROM hourly_stat(dt, 1, 'revenue')
$$;

CREATE FUNCTION HourlyOrderVoucherStat(dt int)
RETURNS TABLE ("time" int, min numeric, avg numeric, max numeric) LANGUAGE sql AS $$
    SELECT * FROM hourly_stat(dt, 0, 'voucher')
$$;

CREATE FUNCTION HourlyRefundsStat(dt int)
RETURNS TABLE ("time" int, min numeric, avg numeric, max numeric) LANGUAGE sql AS $$
    SELECT * FROM hourly_stat(dt, 0, 'refund')
$$;

CREATE FUNCTION GetHourRevenue("dateFrom" timestamp, "dateTo" timestamp)
RETURNS TABLE (Hour timestamp, Revenue numeric, Orders int) LANGUAGE sql AS $$
    SELECT date_trunc('hour', created_at), sum(revenue), count(*)::int
    FROM orders WHERE created_at BETWEEN "dateFrom" AND "dateTo"
    GROUP BY 1 ORDER BY 1
$$;

CREATE FUNCTION GetHourRegistrations("dateFrom" timestamp, "dateTo" timestamp)
RETURNS TABLE (Hour timestamp, Registrations int) LANGUAGE sql AS $$
    SELECT date_trunc('hour', registered_at), count(*)::int
    FROM users WHERE registered_at BETWEEN "dateFrom" AND "dateTo"
    GROUP BY 1 ORDER BY 1
$$;

-- Consolidated and all orders dispatched: the day of dt (or "dateFrom".."dateTo") up to its end ('now'), its last hour ('m') and minute ('s')
CREATE FUNCTION DispatchedOrdersForPeriod(dt timestamp DEFAULT NULL, "dateFrom" timestamp DEFAULT NULL, "dateTo" timestamp DEFAULT NULL)
RETURNS TABLE (t text, consolidatedOrdersCount numeric, allOrdersCount numeric) LANGUAGE sql AS $$
    SELECT p.t, count(o.order_id) FILTER (WHERE o.consolidated), count(o.order_id)
    FROM (SELECT coalesce("dateTo", dt, localtimestamp) AS e) e
    CROSS JOIN LATERAL (VALUES ('now', coalesce("dateFrom", date_trunc('day', e.e))),
                               ('m', e.e - interval '1 hour'), ('s', e.e - interval '1 minute')) p(t, s)
    LEFT JOIN dispatched_orders o ON o.dispatched_at BETWEEN p.s AND e.e
    GROUP BY p.t
$$;

CREATE FUNCTION Consolidation_StatsPercCoOrdersByDateMonthPeriod("interval" text)
RETURNS TABLE (Date timestamp, ConsolidatedOrders int, AllOrders int, Percentage numeric) LANGUAGE sql AS $$
    SELECT date_trunc("interval", dispatched_at), (count(*) FILTER (WHERE consolidated))::int, count(*)::int,
           round(100.0 * count(*) FILTER (WHERE consolidated) / count(*), 2)
    FROM dispatched_orders GROUP BY 1 ORDER BY 1
$$;

CREATE FUNCTION ConsolidationStatisticPerLocation("dateFrom" timestamp, "dateTo" timestamp)
RETURNS TABLE (locationCode text, ordersQty int, ordersConsolidatedQty int, consignmentsQty int, savings numeric,
               unitsQty int, avgDaysFromApprovedToDispatched numeric, dispatchCount int) LANGUAGE sql AS $$
    SELECT o.location_code, count(*)::int, (count(*) FILTER (WHERE o.consolidated))::int, count(DISTINCT o.consignment_id)::int,
           (SELECT sum(c.saving) FROM consignments c
            WHERE c.location_code = o.location_code AND c.dispatched_at BETWEEN "dateFrom" AND "dateTo"),
           sum(o.items)::int, round(avg(extract(epoch FROM o.dispatched_at - o.created_at) / 86400), 2),
           count(DISTINCT o.dispatched_at::date)::int
    FROM dispatched_orders o WHERE o.dispatched_at BETWEEN "dateFrom" AND "dateTo"
    GROUP BY o.location_code
$$;

CREATE FUNCTION DeliveryCost_GetTotalDeliveryCosts()
RETURNS TABLE (DeliveryCosts numeric, Savings numeric) LANGUAGE sql AS $$
    SELECT coalesce(sum(delivery_cost), 0), coalesce(sum(saving), 0) FROM consignments
$$;

-- Staff count and work hours of an activity on the days of a period, all locations
CREATE FUNCTION staff_totals("dateFrom" timestamp, "dateTo" timestamp, activity text)
RETURNS TABLE (staffQtyUsedTotal int, workHoursTotal int) LANGUAGE sql AS $$
    SELECT coalesce(sum(staff_qty), 0)::int, coalesce(sum(work_hours), 0)::int
    FROM staff_hours s WHERE s.activity = staff_totals.activity AND s.work_date BETWEEN "dateFrom"::date AND "dateTo"::date
$$;

-- Units received at a location (all when null) of a stock type (all when null), and at all locations
CREATE FUNCTION ReceivingForShortPeriod("dateFrom" timestamp, "dateTo" timestamp, "stockType" text, "locationCode" text)
RETURNS TABLE (receivedQty int, receivedQtyTotal int, staffQtyUsedTotal int, workHoursTotal int) LANGUAGE sql AS $$
    SELECT coalesce(sum(units) FILTER (WHERE ("locationCode" IS NULL OR location_code = "locationCode")
                                       AND ("stockType" IS NULL OR stock_type = "stockType")), 0)::int,
           coalesce(sum(units), 0)::int, s.staffQtyUsedTotal, s.workHoursTotal
    FROM staff_totals("dateFrom", "dateTo", 'receiving') s
    LEFT JOIN receipts r ON r.received_at BETWEEN "dateFrom" AND "dateTo"
    GROUP BY s.staffQtyUsedTotal, s.workHoursTotal
$$;

CREATE FUNCTION ReceivingForLongPeriod("dateFrom" timestamp, "dateTo" timestamp, "stockType" text, "locationCode" text)
RETURNS TABLE (receivedQty int, receivedQtyTotal int, staffQtyUsedTotal int, workHoursTotal int) LANGUAGE sql AS $$
    SELECT * FROM ReceivingForShortPeriod("dateFrom", "dateTo", "stockType", "locationCode")
$$;

CREATE FUNCTION PickingForShortPeriod("dateFrom" timestamp, "dateTo" timestamp, "locationCode" text)
RETURNS TABLE (pickedQty int, pickedQtyTotal int, staffQtyUsedTotal int, workHoursTotal int) LANGUAGE sql AS $$
    SELECT coalesce(sum(units) FILTER (WHERE "locationCode" IS NULL OR location_code = "locationCode"), 0)::int,
           coalesce(sum(units), 0)::int, s.staffQtyUsedTotal, s.workHoursTotal
    FROM staff_totals("dateFrom", "dateTo", 'picking') s
    LEFT JOIN picks p ON p.picked_at BETWEEN "dateFrom" AND "dateTo"
    GROUP BY s.staffQtyUsedTotal, s.workHoursTotal
$$;

CREATE FUNCTION PickingForLongPeriod("dateFrom" timestamp, "dateTo" timestamp, "locationCode" text)
RETURNS TABLE (pickedQty int, pickedQtyTotal int, staffQtyUsedTotal int, workHoursTotal int) LANGUAGE sql AS $$
    SELECT * FROM PickingForShortPeriod("dateFrom", "dateTo", "locationCode")
$$;

CREATE FUNCTION DispatchForShortPeriod("dateFrom" timestamp, "dateTo" timestamp, "locationCode" text)
RETURNS TABLE (consignmentsDispatchedQty int, consignmentsDispatchedQtyTotal int, staffQtyUsedTotal int, workHoursTotal int) LANGUAGE sql AS $$
    SELECT (count(c.consignment_id) FILTER (WHERE "locationCode" IS NULL OR c.location_code = "locationCode"))::int,
           count(c.consignment_id)::int, s.staffQtyUsedTotal, s.workHoursTotal
    FROM staff_totals("dateFrom", "dateTo", 'dispatch') s
    LEFT JOIN consignments c ON c.dispatched_at BETWEEN "dateFrom" AND "dateTo"
    GROUP BY s.staffQtyUsedTotal, s.workHoursTotal
$$;

CREATE FUNCTION DispatchForLongPeriod("dateFrom" timestamp, "dateTo" timestamp, "locationCode" text)
RETURNS TABLE (consignmentsDispatchedQty int, consignmentsDispatchedQtyTotal int, staffQtyUsedTotal int, workHoursTotal int) LANGUAGE sql AS $$
    SELECT * FROM DispatchForShortPeriod("dateFrom", "dateTo", "locationCode")
$$;

-- Per day, week or month ("interval"): units received, dispatched and picked, and picking seconds per unit
CREATE FUNCTION DistributionCenter_ReceivingStatsByDateMonthPeriod("interval" text)
RETURNS TABLE (Date timestamp, Units int) LANGUAGE sql AS $$
    SELECT date_trunc("interval", received_at), sum(units)::int FROM receipts GROUP BY 1 ORDER BY 1
$$;

CREATE FUNCTION DistributionCenter_DispatchStatsByDateMonthPeriod("interval" text)
RETURNS TABLE (Date timestamp, Units int) LANGUAGE sql AS $$
    SELECT date_trunc("interval", dispatched_at), sum(items)::int FROM dispatched_orders GROUP BY 1 ORDER BY 1
$$;

CREATE FUNCTION DistributionCenter_PickingStatsByDateMonthPeriod("interval" text)
RETURNS TABLE (Date timestamp, Units int) LANGUAGE sql AS $$
    SELECT date_trunc("interval", picked_at), sum(units)::int FROM picks GROUP BY 1 ORDER BY 1
$$;

CREATE FUNCTION DistributionCenter_PickingTimeStatsByDateMonthPeriod("interval" text)
RETURNS TABLE (Date timestamp, AvgSeconds numeric) LANGUAGE sql AS $$
    SELECT date_trunc("interval", picked_at), round(sum(seconds) / nullif(sum(units), 0), 2) FROM picks GROUP BY 1 ORDER BY 1
$$;
